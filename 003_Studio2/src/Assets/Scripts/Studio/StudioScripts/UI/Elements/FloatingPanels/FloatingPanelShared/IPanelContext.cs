using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared
{
    // You implement this interface into a class to generically send this panels parent to the floating panel
    // The floating panel will then be able to know the source panel is generated and used correctly.
    public interface IPanelContext
    {
        public GameObject PanelContext { get; }
    }
}
