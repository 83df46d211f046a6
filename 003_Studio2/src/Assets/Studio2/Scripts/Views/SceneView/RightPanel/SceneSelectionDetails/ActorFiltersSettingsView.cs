/*
 * Shows and edits the filter settings of the selected actor in a collapsible details section,
 * handing every change to an ActorFiltersPresenter that is created in Awake. The view keeps only
 * the last ActorFiltersData passed to SetActorFiltersData, and every visibility and enabled
 * property reads from that snapshot. User actions go the other way: the toggle methods and the
 * step-height input field send requests to the presenter instead of editing the snapshot, so what
 * is shown only changes when new data is pushed in. UpdateContent refreshes the face capture
 * entry, asks the presenter to set up its data, and then raises the value-changed notification.
 */
using Serilog;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Studio2.Scripts;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;
using UnityEngine;
using UnityEngine.UI;
using Entities.Abstractions.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class ActorFiltersSettingsView : DetailsPanelSectionContentBase, IActorFiltersView
    {

        [SerializeField] private FaceCaptureEntry _faceCaptureEntry;
        [SerializeField] private MeasurementInputField _elevationTrackingStepHeightInputField;

        private ActorFiltersData _actorFiltersData;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private Serilog.ILogger _logger;

        public override CollapsibleSections CollapsibleSection => CollapsibleSections.DETAILS_ACTOR_FILTERS;
        public override OnboardingSection OnboardingSection => OnboardingSection.DETAILS_ACTOR_FILTERS;
        /// <summary>
        /// Hidden while recording, unlike the coil options section, which stays visible.
        /// </summary>
        public override bool ShowDuringRecording { get; } = false;
        public IActorFiltersPresenter Presenter { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The logger is built before the presenter because the presenter takes it as a
            // constructor argument.
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ActorFiltersSettingsView>().WithUnityContext(this);
            // The presenter receives this view and the shared ScenePresenter instance, and
            // Presenter stays unset until this line runs.
            Presenter = new ActorFiltersPresenter(this, ScenePresenter.instance, _mixPanelTrackingManager, _logger);
            _faceCaptureEntry.SetMixpanelManager(_mixPanelTrackingManager);
            _elevationTrackingStepHeightInputField.onInputChanged += _stepHeightInputField_onInputChanged;
            _elevationTrackingStepHeightInputField.onInputCommitted += _stepHeightInputField_onInputCommitted;
            // Step height is limited to the range 0.1 to 0.5 metres.
            _elevationTrackingStepHeightInputField.SetMinMaxMeters(0.1f, 0.5f, true, true);
        }

        private void OnDestroy()
        {
            // Disposes the presenter and removes both input handlers, so the field no longer calls
            // into this destroyed view.
            Presenter.Dispose();
            _elevationTrackingStepHeightInputField.onInputChanged -= _stepHeightInputField_onInputChanged;
            _elevationTrackingStepHeightInputField.onInputCommitted -= _stepHeightInputField_onInputCommitted;
        }

        /// <summary>
        /// Live edits go to the presenter as update requests, while the commit handler below sends
        /// a separate commit request, so the presenter can tell intermediate values from the final
        /// one.
        /// </summary>
        private void _stepHeightInputField_onInputChanged(object sender, float value)
        {
            Presenter.RequestUpdateStepHeight(value);
        }

        private void _stepHeightInputField_onInputCommitted(object sender, float value)
        {
            Presenter.RequestCommitStepHeight(value);
        }

        public void SetActorFiltersData(ActorFiltersData data)
        {
            _actorFiltersData = data;
            // The step height is written into the field only while elevation tracking is enabled;
            // otherwise the field keeps whatever it showed before. The without-notify setter keeps
            // this display refresh separate from the onInputChanged path that user edits take.
            if (_actorFiltersData.isElevationTrackingEnabled) {
                _elevationTrackingStepHeightInputField.SetCurrentMetersWithoutNotify(data.stepHeight);
            }
            // Raised after each new snapshot so listeners re-read the properties.
            RaiseOnValueChanged();
        }

        public override void UpdateContent()
        {
            _faceCaptureEntry.UpdateSelectedAction();
            Presenter.SetUpPresenterData();
            // The order is face capture entry first, then the presenter's data setup, then a
            // single notification.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The section has content if any of the three groups has filters. For example, body false,
        /// hands false and face true gives true.
        /// </summary>
        public override bool HasContent => AreBodyFiltersVisible || AreHandsFiltersVisible || AreFaceFiltersVisible;
        public bool AreBodyFiltersVisible => _actorFiltersData.HasBodyFilters;
        public bool AreHandsFiltersVisible => _actorFiltersData.HasHandsFilters;
        public bool AreFaceFiltersVisible => _actorFiltersData.HasFaceFilters;

        public bool IsLocomotionFilterAvailable => _actorFiltersData.IsLocomotionFilterAvailable;
        public bool IsLocomotionFilterEnabled => _actorFiltersData.isLocomotionFilterEnabled;
        /// <summary>
        /// The elevation tracking row shows when the locomotion filter is available or already
        /// enabled, so an enabled but unavailable filter still shows it.
        /// </summary>
        public bool IsElevationTrackingVisible => _actorFiltersData.IsLocomotionFilterAvailable || IsLocomotionFilterEnabled;
        public bool IsElevationTrackingAvailable => _actorFiltersData.isElevationTrackingAvailable;
        public bool IsElevationTrackingEnabled => _actorFiltersData.isElevationTrackingEnabled;
        public bool IsTreadmillFilterAvailable => _actorFiltersData.isTreadmillFilterAvailable;
        public bool IsTreadmillFilterEnabled => _actorFiltersData.isTreadmillFilterEnabled;
        public bool IsToeBendFilterAvailable => _actorFiltersData.isToeBendFilterAvailable;
        public bool IsToeBendFilterEnabled => _actorFiltersData.isToeBendFilterEnabled;
        public bool IsKneePopFilterAvailable => _actorFiltersData.isKneePopFilterAvailable;
        public bool IsKneePopFilterEnabled => _actorFiltersData.isKneePopFilterEnabled;

        /// <summary>
        /// Each toggle requests the opposite of the current snapshot value. For example, an enabled
        /// filter sends false. The snapshot itself is not changed here.
        /// </summary>
        public void ToggleLocomotionFilter()
        {
            Presenter.RequestSetLocomotionFilter(!IsLocomotionFilterEnabled);
        }

        public void ToggleLocomotionElevationTracking()
        {
            Presenter.RequestSetElevationTracking(!IsElevationTrackingEnabled);
        }

        public void ToggleToeBendFilter()
        {
            Presenter.RequestSetToeBendFilter(!IsToeBendFilterEnabled);
        }

        public void ToggleTreadmillFilter()
        {
            Presenter.RequestSetTreadmillFilter(!IsTreadmillFilterEnabled);
        }

        public void ToggleKneePopFilter()
        {
            Presenter.RequestSetKneePopFilter(!IsKneePopFilterEnabled);
        }

        public bool IsHandsSmoothingFilterAvailable => _actorFiltersData.IsHandsSmoothingFilterAvailable;
        public bool IsHandsSmoothingFilterEnabled => _actorFiltersData.IsHandsSmoothingFilterEnabled;

        public void ToggleHandsSmoothingFilter()
        {
            Presenter.RequestSetHandsSmoothingFilter(!IsHandsSmoothingFilterEnabled);
        }
    }
}
