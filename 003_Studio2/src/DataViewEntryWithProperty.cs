using System;
using Jalvorix.Smartsuit.Studio;

/// <summary>
/// A list entry view of one data item whose public members are bound to its UI controls;
/// <see cref="RaiseOnValueChanged"/> makes the bound controls read them again.
/// </summary>
public abstract class DataViewEntryWithProperty<T> : DataViewEntry<T>, ISerializedProperty where T : class
{
    public event EventHandler onValueChanged;

    public void RaiseOnValueChanged()
    {
        onValueChanged?.Invoke(this, EventArgs.Empty);
    }

    public override void InitializeData(T setup)
    {
        base.InitializeData(setup);
        RaiseOnValueChanged();
    }
}
