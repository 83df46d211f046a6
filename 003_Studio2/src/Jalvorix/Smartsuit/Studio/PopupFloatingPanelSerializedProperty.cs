using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// A bound floating panel shown as a popup: it blocks the rest of the UI while it is open, unless made non-blocking.
    /// </summary>
    public abstract class PopupFloatingPanelSerializedProperty : FloatingPanelSerializedProperty
    {
        private bool _isBlocking = true;

        public override bool IsBlocking => _isBlocking;

        /// <summary>What is placed on screen: the panel's container.</summary>
        protected Transform PanelTransform => panelContainer != null ? panelContainer.transform : transform;

        protected void ConvertToBlocking() => _isBlocking = true;

        protected void ConvertToNonBlocking() => _isBlocking = false;
    }
}
