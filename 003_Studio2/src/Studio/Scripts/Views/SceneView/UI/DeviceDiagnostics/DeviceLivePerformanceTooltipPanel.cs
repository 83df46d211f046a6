/*
 * A floating tooltip panel that copies the title, description, status text and colour from a
 * performance indicator, then notifies bound views.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceLivePerformanceTooltipPanel : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_LIVE_PERFORMANCE_PANEL;
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Content { get; private set; }
        public Color ContentColor { get; private set; }

        /// <summary>
        /// Values are copied, not linked, so the panel shows stale data until this is called again
        /// after the indicator updates.
        /// </summary>
        public void SetPanelData(DevicePerformanceIndicator devicePerformanceIndicators)
        {
            Title = devicePerformanceIndicators.title;
            Description = devicePerformanceIndicators.description;
            Content = devicePerformanceIndicators.content;
            ContentColor = devicePerformanceIndicators.contentColor;
            RaiseOnValueChanged();
        }
    }
}
