using System;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// A floating panel whose public members are bound to its UI controls: <see cref="RaiseOnValueChanged"/> makes
    /// the bound UIPropertyBehaviours read them again.
    /// </summary>
    public abstract class FloatingPanelSerializedProperty : FloatingPanel, ISerializedProperty
    {
        public event EventHandler onValueChanged;

        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
