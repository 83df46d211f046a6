/*
 * Builds the display values for one paired gloves device in a coil diagnostics list.
 * UpdateUIValues reads the coil signal status and residual quality from the device, stores them,
 * and raises a change notification. The public properties bound by the view then derive text,
 * tooltip, colour, debug text and the warning flag from those stored values. The status shows as a
 * fixed description for NoSignal and Saturated; for Uninitialized and Ok it shows a quality label
 * with a percentage.
 */
using System;
using EntityTypes;
using Entities.Animation.Actions.LiveActions;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using MathNet.Numerics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedDeviceEntry : SelectedListDataViewEntryWithProperty<SmartglovesComponent>
    {
        /// <summary>
        /// Snapshots taken in UpdateUIValues; the text, colour and tooltip properties read these
        /// rather than asking the device again, so they stay stale until the next update.
        /// </summary>
        private CoilSignalStatus _signalStatus;
        private CoilResidualQuality _residualQuality;

        /// <summary>
        /// Unlike the two snapshot fields, this is read from the device on every access, so the
        /// percentage can be newer than the quality label shown beside it.
        /// </summary>
        private float _latestEmfResidualPercent => value.GetCoilProSensorEmfResidual();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            UpdateUIValues();
        }

        /// <summary>
        /// Both values are refreshed before RaiseOnValueChanged so that bound properties re-read a
        /// consistent pair; the instancer calls this for every entry to refresh the whole list.
        /// </summary>
        public void UpdateUIValues()
        {
            _signalStatus = CoilProHelper.GetCoilSignalStatus(value);
            _residualQuality = CoilProHelper.GetCoilSignalQuality(value);
            
            RaiseOnValueChanged();
        }

        private string GetStatusText()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.NoSignal:
                    return _signalStatus.GetDescription();
                case CoilSignalStatus.Saturated:
                    return _signalStatus.GetDescription();
                case CoilSignalStatus.Uninitialized:
                    return GetSignalQualityText();
                case CoilSignalStatus.Ok:
                    return GetSignalQualityText();
            }
            // Reached only for a CoilSignalStatus value not listed above.
            throw new NotImplementedException();
        }

        private string GetSignalQualityText()
        {
            // Quality is the inverse of the residual, clamped to 0..100 and rounded to a whole
            // number: a residual of 12.4 gives 87.6 and shows 88%, and a residual of 130 gives
            // -30, which is clamped to 0%.
            float roundedEmfResidualPercentQuality = MathNet.Numerics.Precision.Round(Mathf.Clamp(100 - _latestEmfResidualPercent, 0f, 100f), 0);
            return $"{_residualQuality.GetDescription()} ({roundedEmfResidualPercentQuality}%)";
        }

        private UIColorTags GetRangeStatusColorTag()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.NoSignal:
                    return UIColorTags.SignalNone;
                case CoilSignalStatus.Saturated:
                    return UIColorTags.SignalErrorPrimary;
                case CoilSignalStatus.Uninitialized:
                    return GetResidualQualityColor();
                case CoilSignalStatus.Ok:
                    return GetResidualQualityColor();
            }
            throw new NotImplementedException();
        }

        private UIColorTags GetResidualQualityColor()
        {
            // The four quality levels map to success, warning and two error colours; any other
            // value throws.
            switch (_residualQuality)
            {
                case CoilResidualQuality.Good:
                    return UIColorTags.SignalSuccessPrimary;
                case CoilResidualQuality.Fair:
                    return UIColorTags.SignalWarningPrimary;
                case CoilResidualQuality.Poor:
                    return UIColorTags.SignalErrorPrimary;
                case CoilResidualQuality.Bad:
                    return UIColorTags.SignalErrorSecondary;
            }
            throw new NotImplementedException();
        }

        private string GetStatusTooltip()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.NoSignal:
                    return "No Coil Pro EMF signal detected.";
                case CoilSignalStatus.Saturated:
                    return "The magnetic field strength is exceeding the sensor limit, possibly due to proximity to Coil Pro, a Smartglove hub or other electrical interference.";
                case CoilSignalStatus.Uninitialized:
                    return "The Coil Pro position has not yet been fully determined. Move your hands around in a spot with good signal quality.";
                case CoilSignalStatus.Ok:
                    return "Indicates the quality and accuracy of the Coil Pro signal.";
            }
            throw new NotImplementedException();
        }

        private string GetDebugText()
        {
            // Returning null hides the debug block, because ShowDebugText is false for null or
            // whitespace.
            if (!HideFeaturesManager.liveInputDebugInfo.isVisible.Value)
            {
                return null;
            }

            return $"Flip decided: {value.IsCoilProSensorEmfFlipDecided()}\n" +
                   $"Position trust: {value.GetCoilProSensorPositionTrust():F2}";
        }

        public override string displayName => value.GetDisplayName(true);
        public string StatusText => GetStatusText();
        public string StatusTooltip => GetStatusTooltip();
        public string DebugText => GetDebugText();
        public bool ShowDebugText => !string.IsNullOrWhiteSpace(DebugText);
        /// <summary>
        /// Tied to the Uninitialized status, the state the tooltip describes as the coil position
        /// not yet being determined.
        /// </summary>
        public bool ShowEmfFlipUndecidedWarning => _signalStatus == CoilSignalStatus.Uninitialized;
        public Color StatusColor => StudioColorManager.GetColor(GetRangeStatusColorTag());
        public Sprite DeviceIcon => InputDeviceUtilities.GetInputDeviceTypeIcon(value, SpriteSizes.SMALL);
    }
}
