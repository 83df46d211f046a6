/*
 * Floating tooltip that shows diagnostics for one device sensor: identity, calibration state,
 * magnetometer state and saturation flags, each as a label plus a palette color. SetSensorData
 * selects the sensor, fills the fixed fields, then forces one diagnostics refresh. Later
 * UpdateDiagnosticsData calls refresh only while the panel is visible and only for the sensor
 * currently shown. ResetPanelData clears the selection, so further updates are ignored until a
 * sensor is set again. SetBottomArrow and SetRightArrow re-anchor the panel above or to the left
 * of the hovered entry and choose which arrow the UI draws.
 */
using System;
using DeviceLibrary.WiFi;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceSensorsDataPanel : FloatingPanelSerializedProperty
    {
        private const float TOOLTIP_OFFSET_SCALE_FACTOR = 0.008f;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL;

        private SensorData _shownSensor;
        /// <summary>
        /// Palette tag used for every value that is not a problem and for all colors after a reset.
        /// </summary>
        private UIColorTags _sensorNormalValueColor = UIColorTags.PrimaryTextNormal;

        public bool ShowBottomArrow { get; private set; }
        public bool ShowRightArrow => !ShowBottomArrow;

        public bool HasMagnetometer { get; private set; }
        public bool HasEMF { get; private set; }
        public bool HasCalibrationValue { get; private set; }

        public string SensorId { get; private set; }
        public string SensorName { get; private set; }
        public string CalibrationStatus { get; private set; }
        public string MagnetometerStatus { get; private set; }
        public string EMFStatus { get; private set; }
        public string GyroscopeSaturatedValue { get; private set; }
        public string AccelerometerSaturatedValue { get; private set; }

        public Color CalibrationStatusColor { get; private set; }
        public Color MagnetometerStatusColor { get; private set; }
        public Color EMFStatusColor { get; private set; }
        public Color GyroscopeSaturatedColor { get; private set; }
        public Color AccelerometerSaturatedColor { get; private set; }

        public void SetSensorData(SensorData sensorsData, IMCUSensorData diagnosticsData)
        {
            _shownSensor = sensorsData;
            SensorName = sensorsData.SensorName;
            SensorId = sensorsData.SensorId;
            HasCalibrationValue = sensorsData.HasCalibrationValues;
            // Missing calibration uses the error color, while a disabled magnetometer and
            // saturation further down use the warning color.
            CalibrationStatus = sensorsData.MissingCalibration ? "No" : "Yes";
            CalibrationStatusColor = sensorsData.MissingCalibration
                ? StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary)
                : StudioColorManager.GetColor(_sensorNormalValueColor);
            HasEMF = sensorsData.HasEMF;
            HasMagnetometer = sensorsData.HasMagnetometer;

            // Forced so the values are filled even when the panel is not visible yet.
            UpdateDiagnosticsData(sensorsData, diagnosticsData, true);
        }

        public void UpdateDiagnosticsData(SensorData sensorsData, IMCUSensorData diagnosticsData, bool forceUpdate = false)
        {
            // Hidden panels skip regular updates; forceUpdate bypasses this for the first fill
            // from SetSensorData.
            if (!IsVisible && !forceUpdate) return;
            // Data for any sensor other than the one shown is dropped. After ResetPanelData,
            // _shownSensor is null and no update gets through.
            if (!sensorsData.Equals(_shownSensor)) return;

            var magnetometerDisabled = diagnosticsData.GetMagnetometerDisabled();
            MagnetometerStatus = magnetometerDisabled ? "Disabled" : "Enabled";
            MagnetometerStatusColor = magnetometerDisabled
                ? StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary)
                : StudioColorManager.GetColor(_sensorNormalValueColor);

            var emfSaturated = diagnosticsData.GetEmfSaturated();
            EMFStatus = GetSaturationString(emfSaturated);
            EMFStatusColor = GetSaturationColor(emfSaturated);

            var gyroscopeSaturated = diagnosticsData.GetGyroscopeSaturated();
            GyroscopeSaturatedValue = GetSaturationString(gyroscopeSaturated);
            GyroscopeSaturatedColor = GetSaturationColor(gyroscopeSaturated);

            var accelerometerSaturated = diagnosticsData.GetAccelerometerSaturated();
            AccelerometerSaturatedValue = GetSaturationString(accelerometerSaturated);
            AccelerometerSaturatedColor = GetSaturationColor(accelerometerSaturated);

            RaiseOnValueChanged();
        }

        private string GetSaturationString(bool saturated)
        {
            return saturated ? "Oversaturated" : "OK";
        }

        private Color GetSaturationColor(bool saturated)
        {
            return saturated ? 
                StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary) : 
                StudioColorManager.GetColor(_sensorNormalValueColor);
        }

        public void ResetPanelData()
        {
            _shownSensor = null;

            SensorName = null;
            SensorId = null;
            HasCalibrationValue = false;
            HasEMF = false;
            HasMagnetometer = false;
            CalibrationStatus = null;
            MagnetometerStatus = null;
            EMFStatus = null;
            GyroscopeSaturatedValue = null;
            AccelerometerSaturatedValue = null;
            CalibrationStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            MagnetometerStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            EMFStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            GyroscopeSaturatedColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            AccelerometerSaturatedColor = StudioColorManager.GetColor(_sensorNormalValueColor);

            RaiseOnValueChanged();
        }

        public void SetBottomArrow(float sensorEntryHeight)
        {
            var rectTransform = UnityHelper.GetRectTransform(this);
            // Anchors to the bottom center of the parent. A negative pivot y puts the anchor point
            // below the panel, so the panel sits above it.
            rectTransform.anchorMin = new Vector2(0.5f, 0);
            rectTransform.anchorMax = new Vector2(0.5f, 0);

            var offset = GetOffset(sensorEntryHeight);
            // Example: an entry height of 50 gives an offset of 0.4 and a pivot y of -0.4. That
            // leaves a gap of 0.4 of the panel's height between the anchor and the panel's bottom
            // edge.
            rectTransform.pivot = new Vector2(0.5f, -offset);

            ShowBottomArrow = true;
            RaiseOnValueChanged();
        }

        public void SetRightArrow(float sensorEntryHeight)
        {
            var rectTransform = UnityHelper.GetRectTransform(this);
            // Anchors to the middle of the parent's right edge. A pivot x above 1 places the panel
            // to the left of the anchor point.
            rectTransform.anchorMin = new Vector2(1, 0.5f);
            rectTransform.anchorMax = new Vector2(1, 0.5f);

            var offset = GetOffset(sensorEntryHeight);
            // With the same height of 50 the pivot x is 1.4, a gap of 0.4 of the panel's width
            // left of the anchor.
            rectTransform.pivot = new Vector2(1 + offset, 0.5f);

            ShowBottomArrow = false;
            RaiseOnValueChanged();
        }

        private float GetOffset(float sensorEntryHeight)
        {
            // Scales linearly: a height of 100 gives 0.8, so taller entries push the panel further
            // from its anchor.
            return sensorEntryHeight * TOOLTIP_OFFSET_SCALE_FACTOR;
        }
    }
}
