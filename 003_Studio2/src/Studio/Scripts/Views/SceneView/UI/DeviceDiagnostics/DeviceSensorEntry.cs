/*
 * Represents one sensor indicator in a device diagnostics view. SetSensor stores the sensor
 * description and diagnostics; UpdateDiagnosticsData refreshes diagnostics, pushes them to the
 * shared sensor data panel and recomputes the sensor state, which drives the colour and tooltip.
 * On pointer enter, the shared panel is positioned with an arrow and filled, then opened through
 * the serialized hook; pointer exit closes it and clears its data. ResetSensor returns the entry
 * to the unknown state, which blocks both updates and the hover panel.
 */
using DeviceLibrary.WiFi;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using IMCUSensorData = EntityTypes.LiveInputFrames.IMCUSensorData;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceSensorEntry : SerializedPropertyBase
    {
        [SerializeField] private FloatingPanelHookOnRequest floatingPanelHookOnRequest;

        private SensorTooltipPosition _tooltipPosition;

        private DeviceSensorsDataPanel _mDeviceSensorsDataPanel;

        /// <summary>
        /// Fetched lazily on first use and cached, because every sensor entry shares the same
        /// floating panel instance.
        /// </summary>
        private DeviceSensorsDataPanel deviceSensorsDataPanel
        {
            get
            {
                if (_mDeviceSensorsDataPanel == null)
                {
                    _mDeviceSensorsDataPanel = FloatingPanel.Get<DeviceSensorsDataPanel>(FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL);
                }
                return _mDeviceSensorsDataPanel;
            }
        }

        private SensorData _sensorsData;
        private IMCUSensorData _diagnosticsData;
        private SensorState _sensorState;

        private Color GetSensorStateColor()
        {
            switch (_sensorState)
            {
                case SensorState.DataStreaming:
                    return StudioColorManager.GetColor(UIColorTags.SignalSuccessPrimary);
                case SensorState.InitFailedSoftware:
                    return StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);
                case SensorState.InitFailedHardware:
                    return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
                case SensorState.SensorStateUnknown:
                    return StudioColorManager.GetColor(UIColorTags.SignalNone);
            }

            return StudioColorManager.GetColor(UIColorTags.SignalNone);
        }

        public void SetSensor(SensorData sensorsData, IMCUSensorData diagnosticsData)
        {
            _sensorsData = sensorsData;
            _diagnosticsData = diagnosticsData;
            UpdateDiagnosticsData(diagnosticsData);
        }

        public void UpdateDiagnosticsData(IMCUSensorData diagnosticsData)
        {
            // Diagnostics that arrive before SetSensor or after ResetSensor are dropped, because
            // the state cannot be computed without sensor data.
            if (_sensorsData == null) { return; }

            _diagnosticsData = diagnosticsData;
            deviceSensorsDataPanel.UpdateDiagnosticsData(_sensorsData, _diagnosticsData, false);
            // The state is derived from both the sensor description and the latest diagnostics,
            // and it selects the colour and the tooltip text.
            _sensorState = _sensorsData.GetSensorState(_diagnosticsData);

            RaiseOnValueChanged();
        }

        public void ResetSensor()
        {
            _sensorsData = null;
            _diagnosticsData = null;
            _sensorState = SensorState.SensorStateUnknown;
            RaiseOnValueChanged();
        }

        public void SetSensorTooltipPosition(SensorTooltipPosition sensorTooltipPosition)
        {
            _tooltipPosition = sensorTooltipPosition;
        }

        public string SensorTooltipText
        {
            get
            {
                // Only the unknown state shows a text tooltip; known states show the data panel on
                // hover.
                if (_sensorState != SensorState.SensorStateUnknown)
                {
                    return null;
                }

                return "Sensor data unavailable";
            }
        }

        public Color SensorColor => GetSensorStateColor();

        public void OnPointerEnter()
        {
            // Skips opening when there is no data to show, or when the shared panel is already
            // open for this or another entry.
            if (_sensorState == SensorState.SensorStateUnknown || deviceSensorsDataPanel.IsVisible || _sensorsData == null) { return; }

            RectTransform rectTransform = UnityHelper.GetRectTransform(this);
            // The height is scaled by localScale.y so the arrow offset matches the entry's size on
            // screen.
            float rectTransformHeight = rectTransform.rect.height * rectTransform.localScale.y;

            // Positions other than Bottom and Right leave the arrow as it is.
            switch (_tooltipPosition)
            {
                case SensorTooltipPosition.Bottom:
                    deviceSensorsDataPanel.SetBottomArrow(rectTransformHeight);
                    break;
                case SensorTooltipPosition.Right:
                    deviceSensorsDataPanel.SetRightArrow(rectTransformHeight);
                    break;
            }
            deviceSensorsDataPanel.SetSensorData(_sensorsData, _diagnosticsData);
            floatingPanelHookOnRequest.GrabControl();
        }

        public void OnPointerExit()
        {
            // Returns early only when nothing could have been opened; in every other case the
            // panel is closed and cleared.
            if (!deviceSensorsDataPanel.IsVisible && _sensorState == SensorState.SensorStateUnknown)
            {
                return;
            }

            floatingPanelHookOnRequest.ClosePanel();
            deviceSensorsDataPanel.ResetPanelData();
        }
    }
}
