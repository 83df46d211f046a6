/*
 * Contract for a panel that exposes its GameObject and whose visibility can be read and set.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared
{
    public interface IPanel
    {
        public bool       IsVisible { get; }
        GameObject        gameObject { get; }
        void              SetPanelVisibility(bool isVisible);
    }
}
