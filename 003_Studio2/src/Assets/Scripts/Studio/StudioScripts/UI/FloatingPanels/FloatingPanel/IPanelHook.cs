/*
 * Contract for a GameObject-backed hook that is handed an IPanel through OverridePanel.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared
{
    public interface IPanelHook
    {
        void       OverridePanel(IPanel panel);
        GameObject gameObject { get; }
    }
}
