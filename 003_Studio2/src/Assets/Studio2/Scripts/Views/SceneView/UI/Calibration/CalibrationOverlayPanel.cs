using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    /// <summary>
    /// The overlay shown during calibration: the countdown before the actors hold still, the "calibrating" state,
    /// the Coil Pro actors still out of range and the cancel button. Its public members are bound to its controls.
    /// </summary>
    public class CalibrationOverlayPanel : FloatingPanelSerializedProperty
    {
        private const int COUNTDOWN_STEP_MILLISECONDS = 1000;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CALIBRATION_COUNTDOWN_PANEL;

        public CalibrationRequestArgs Request { get; private set; }
        public bool IsCoilProCalibration { get; private set; }
        public bool IsCoilProCalibrationAllowed { get; private set; }
        public bool HasMultipleCoilActors { get; private set; }
        public bool ShowCountdown { get; private set; }
        public bool ShowCalibrating { get; private set; }
        public bool ShowCompleted { get; private set; }
        public bool ShowActorsInRangeList { get; private set; }
        public bool ShowCancelButton { get; private set; }
        public string CountdownText { get; private set; }
        public IReadOnlyList<CoilCalibratingActor> CoilCalibratingActors { get; private set; } = new List<CoilCalibratingActor>();

        public void ShowCalibrationUI(CalibrationRequestArgs request)
        {
            Request = request;
            ShowCountdown = ShowCalibrating = ShowCompleted = ShowActorsInRangeList = ShowCancelButton = false;
            CountdownText = null;
            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        public void HideCalibrationUI()
        {
            Request = null;
            CloseFloatingPanel();
            RaiseOnValueChanged();
        }

        public void ShowCalibrationCountdownUI(bool isCoilProCalibration, bool isCoilProCalibrationAllowed, bool hasMultipleCoilActors)
        {
            IsCoilProCalibration = isCoilProCalibration;
            IsCoilProCalibrationAllowed = isCoilProCalibrationAllowed;
            HasMultipleCoilActors = hasMultipleCoilActors;
            ShowCountdown = true;
            ShowCalibrating = false;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Waits <paramref name="startDelayMilliseconds"/> for the actors to take their pose, then counts down
        /// <paramref name="seconds"/>; <paramref name="onCountdownTick"/> runs before each second and may throw to stop it.
        /// </summary>
        public async Task StartCountdown(int seconds, int startDelayMilliseconds, Action onCountdownTick)
        {
            await Task.Delay(startDelayMilliseconds);
            for (int remaining = seconds; remaining > 0; remaining--)
            {
                onCountdownTick?.Invoke();
                CountdownText = remaining.ToString();
                RaiseOnValueChanged();
                await Task.Delay(COUNTDOWN_STEP_MILLISECONDS);
            }
            onCountdownTick?.Invoke();
            CountdownText = null;
            RaiseOnValueChanged();
        }

        public void ShowCalibrationOngoing()
        {
            ShowCountdown = false;
            ShowCalibrating = true;
            RaiseOnValueChanged();
        }

        /// <summary>Shows the calibration as done and waits for the transition to finish.</summary>
        public async Task EndCountdown(int transitionMilliseconds)
        {
            ShowCalibrating = false;
            ShowCompleted = true;
            RaiseOnValueChanged();
            await Task.Delay(transitionMilliseconds);
        }

        public void SetCoilCalibratingActors(List<CoilCalibratingActor> actors)
        {
            CoilCalibratingActors = actors;
            RaiseOnValueChanged();
        }

        public void SetShowActorsInRangeList(bool show)
        {
            ShowActorsInRangeList = show;
            RaiseOnValueChanged();
        }

        public void SetCancelButtonVisibility(bool visible)
        {
            ShowCancelButton = visible;
            RaiseOnValueChanged();
        }
    }
}
