namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// A bound floating panel shown as a popup: it blocks the rest of the UI while it is open.
    /// </summary>
    public abstract class PopupFloatingPanelSerializedProperty : FloatingPanelSerializedProperty
    {
        public override bool IsBlocking => true;
    }
}
