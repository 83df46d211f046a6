using System;
using Studio2.Scripts.DependencyInjection;

/// <summary>
/// Base of the components whose public members are bound to UI controls by path (UIPropertyBehaviour and kin).
/// Its Awake resolves the [StudioInject] fields; <see cref="RaiseOnValueChanged"/> makes the bound controls read again.
/// </summary>
public abstract class SerializedPropertyBase : InjectableMonoBehaviour, ISerializedProperty
{
    public event EventHandler onValueChanged;

    public void RaiseOnValueChanged()
    {
        onValueChanged?.Invoke(this, EventArgs.Empty);
    }
}
