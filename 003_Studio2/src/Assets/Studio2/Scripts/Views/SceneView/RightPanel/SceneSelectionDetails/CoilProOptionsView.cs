/*
 * Shows and edits the options of the selected coil device (mesh visibility, capture-space
 * visibility, inversion and a custom height), and sends each change through
 * ScenePresenter.instance. UpdateContent selects the device again from the scene presenter, moves
 * the onValueUpdated subscription from the old device to the new one, and requests a fresh height
 * handle. Height edits flow from the input field into that handle continuously and are applied to
 * the device; when the field commits, the handle is committed and a tracking event is sent.
 * Recording state and clip view come from global events and decide whether edit options are
 * offered.
 */
using Assets.Studio2.Scripts.UIComponents.Elements;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using System;
using StudioRuntimes.TransformHandles;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class CoilProOptionsView : DetailsPanelSectionContentBase
    {
        /// <summary>
        /// Both flags start false and change only through events, so they stay false until the
        /// first recording or active-clip change arrives.
        /// </summary>
        private bool _isRecording = false;

        private bool _isInClipView = false;

        private UICoilDevice _uiCoilDevice;

        /// <summary>
        /// Handle for the custom height, requested for each selected device. It is null while no
        /// device is selected, and then the update and commit paths return without doing anything.
        /// </summary>
        private IFloatChangeHandle _coilCustomHeightHandle;

        [SerializeField] private MeasurementInputField _coilHeightInputField;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Stays visible during recording, but AreEditOptionsAvailable turns editing off while
        /// recording.
        /// </summary>
        public override bool ShowDuringRecording { get; } = true;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_COIL_PRO_OPTIONS;

        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_COIL_PRO_OPTIONS;

        protected override void Awake()
        {
            base.Awake();
            _coilHeightInputField.onInputChanged += _coilHeightInputField_onInputChanged;
            _coilHeightInputField.onInputCommitted += _coilHeightInputField_onInputCommitted;
            // Coil height is limited to the range 0 to 4.8 metres.
            _coilHeightInputField.SetMinMaxMeters(0f, 4.8f, true, true);
            // These subscriptions to global singletons are removed in OnDestroy; otherwise the
            // singletons would keep calling into a destroyed view.
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
        }

        private void OnDestroy()
        {
            _coilHeightInputField.onInputChanged -= _coilHeightInputField_onInputChanged;
            _coilHeightInputField.onInputCommitted -= _coilHeightInputField_onInputCommitted;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
        }

        private void _coilHeightInputField_onInputChanged(object sender, float value)
        {
            UpdateCoilHeight(value);
        }

        private void _coilHeightInputField_onInputCommitted(object sender, float value)
        {
            CommitCoilHeight(value);
        }

        private void UiCoilDevice_OnValueUpdated(object sender, EventArgs e)
        {
            SetCurrentCoilHeight();
            RaiseOnValueChanged();
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            _isRecording = isRecording;
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs e)
        {
            // Any non-null active clip counts as clip view, and clip view disables editing.
            _isInClipView = e.ActiveUIClip != null;
            RaiseOnValueChanged();
        }

        public override bool HasContent => _uiCoilDevice != null;

        public override void UpdateContent()
        {
            // Detaching from the previously selected device first means repeated UpdateContent
            // calls leave at most one handler on the current device and none on a deselected one.
            if (_uiCoilDevice != null)
            {
                _uiCoilDevice.onValueUpdated -= UiCoilDevice_OnValueUpdated;
                _coilCustomHeightHandle = null;
            }

            // The second out value is discarded. _uiCoilDevice is null when no coil is selected,
            // which also makes HasContent false.
            ScenePresenter.instance.TryGetSelectedCoilPro(out _uiCoilDevice, out _);
            if (_uiCoilDevice != null)
            {
                _uiCoilDevice.onValueUpdated += UiCoilDevice_OnValueUpdated;
                _coilCustomHeightHandle = ScenePresenter.instance.RequestCoilHeightHandle(_uiCoilDevice);
                SetCurrentCoilHeight();
            }
            RaiseOnValueChanged();
        }

        private void SetCurrentCoilHeight()
        {
            // The field shows the device's height from floor, written with the without-notify
            // setter so that this refresh stays off the onInputChanged path.
            _coilHeightInputField.SetCurrentMetersWithoutNotify(_uiCoilDevice.HeightFromFloor);
        }

        private void CommitCoilHeight(float height)
        {
            if (_coilCustomHeightHandle == null)
                return;

            // The final value goes through the same continuous update before Commit, so the handle
            // holds the latest typed value when it is committed.
            UpdateCoilHeight(height);
            _coilCustomHeightHandle.Commit();
            // The tracked value is read back from the handle rather than taken from the input, and
            // converted with UiUtilities.MetersToCm.
            _mixPanelTrackingManager.TrackCoilProCustomHeightValueChanged(UiUtilities.MetersToCm(_coilCustomHeightHandle.GetCurrentValue()));
        }

        private void UpdateCoilHeight(float height)
        {
            if (_coilCustomHeightHandle == null)
                return;

            _coilCustomHeightHandle.UpdateContinuous(height);
            // The device receives the handle's current value rather than the raw input, so the
            // device shows whatever the handle made of the input.
            _uiCoilDevice.SetCustomHeight(_coilCustomHeightHandle.GetCurrentValue());
            RaiseOnValueChanged();
        }


        /// <summary>
        /// These null-conditional reads report false while no device is selected.
        /// </summary>
        public bool MeshShown => _uiCoilDevice?.IsVisible ?? false;

        public bool CaptureSpaceShown => _uiCoilDevice?.IsCaptureSpaceVisible ?? false;

        public bool IsInverted => _uiCoilDevice?.IsInverted ?? false;

        public bool UsesCustomHeight => _uiCoilDevice?.UsesCustomHeight ?? false;

        /// <summary>
        /// The height field appears only when custom height is on and editing is allowed. For
        /// example, custom height on during recording keeps it hidden.
        /// </summary>
        public bool ShowCustomHeightInputField => UsesCustomHeight && AreEditOptionsAvailable;

        public bool AreEditOptionsAvailable => !_isRecording && !_isInClipView;

        /// <summary>
        /// Each toggle asks the scene presenter for the opposite of the device's current state and
        /// then notifies listeners so the view re-reads it.
        /// </summary>
        public void ToggleMeshShown()
        {
            ScenePresenter.instance.CoilVisibilityChangeRequest(_uiCoilDevice, !_uiCoilDevice.IsVisible);
            RaiseOnValueChanged();
        }

        public void ToggleCaptureSpaceShown()
        {
            ScenePresenter.instance.CoilCaptureSpaceVisibilityChangeRequest(_uiCoilDevice, !_uiCoilDevice.IsCaptureSpaceVisible);
            RaiseOnValueChanged();
        }

        public void ToggleIsInverted()
        {
            ScenePresenter.instance.CoilInvertRequest(_uiCoilDevice, !_uiCoilDevice.IsInverted);
            RaiseOnValueChanged();
        }

        public void ToggleUsesCustomHeight()
        {
            ScenePresenter.instance.CoilUseCustomHeightRequest(_uiCoilDevice, !_uiCoilDevice.UsesCustomHeight);
            RaiseOnValueChanged();
        }

    }
}
