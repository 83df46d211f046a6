/*
 * Keeps an actor filters panel in step with the actor clip selected in the scene, and passes the
 * panel's toggles back to that scene. The constructor subscribes to the scene-loaded and
 * actor-state events. SetUpPresenterData then binds to the selected clip: it caches the clip's
 * body layer, a hands layer and a step-height handle, and subscribes to the clip's change
 * requests. Every event path ends in UpdateFilters, which rebuilds an ActorFiltersData snapshot
 * from the clip and sends it to the view. The request methods act on the active scene through the
 * cached clip, refresh post-processing for non-live clips where needed, and record a tracking
 * metric.
 */
using System;
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Animation;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Jalvorix.Smartsuit;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using static StudioRuntimeUnity;
using StudioRuntimes;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters
{
    public class ActorFiltersPresenter : IActorFiltersPresenter
    {
        /// <summary>
        /// Set only by the scene-loaded event. SetUpPresenterData and the request methods
        /// dereference it, so a scene must have loaded before they run.
        /// </summary>
        private IStudioScene _activeScene;
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private readonly ScenePresenter _scenePresenter;

        private IActorClip _selectedActorClip;
        private BaseLayer _selectedClipBodyLayer;
        private BaseLayer _selectedClipHandsLayer;
        /// <summary>
        /// Obtained only when the clip has a body layer. Otherwise it stays null, and both
        /// step-height requests return without doing anything.
        /// </summary>
        private IFloatChangeHandle _snapSpacingStepHeightHandle;
        /// <summary>
        /// Holds the last snapshot sent to the view. Request methods read its access and
        /// availability flags as gates.
        /// </summary>
        private ActorFiltersData _actorFiltersData;

        private readonly ILogger _logger;

        public IActorFiltersView View { get; }

        public ActorFiltersPresenter(IActorFiltersView view, ScenePresenter scenePresenter, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger)
        {
            View = view;

            _mixPanelTrackingManager = mixPanelTrackingManager;

            _scenePresenter = scenePresenter;
            _logger = logger;
            _actorFiltersData = new ActorFiltersData();
            _scenePresenter.onCoilProActorStateChanged += ScenePresenter_onCoilProActorStateChanged;
            _scenePresenter.onSceneLoaded += ScenePresenter_onSceneLoaded;

            // Applies the stored hands smoothing choice at construction, so the device matches the
            // saved preference before any toggle happens.
            WifiManager.SetHandsSmoothingEnabled(playerPrefs.IsHandsSmoothingEnabled);
        }

        public void Dispose()
        {
            _scenePresenter.onCoilProActorStateChanged -= ScenePresenter_onCoilProActorStateChanged;
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
        }

        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            _activeScene = e;
        }

        private void ScenePresenter_onCoilProActorStateChanged(object sender, UIActor actor)
        {
            UpdateFilters();
        }

        private void SelectedActorClip_onChangeRequested(object sender, EventArgs e)
        {
            UpdateFilters();
        }

        public void SetUpPresenterData()
        {
            // Detaches from the previous clip first, so its change requests stop refreshing this
            // panel, and clears every value cached from that clip.
            if (_selectedActorClip != null)
            {
                _selectedActorClip.onChangeRequested -= SelectedActorClip_onChangeRequested;
                _selectedActorClip = null;
                _selectedClipBodyLayer = null;
                _snapSpacingStepHeightHandle = null;
                _selectedClipHandsLayer = null;
            }

            // When this returns false or yields no clip, no handler is attached and no layers or
            // handle are cached.
            if (_scenePresenter.TryGetSelectedActor(out var _, out var _, out var _, out _selectedActorClip) &&
                _selectedActorClip != null)
            {
                _selectedActorClip.onChangeRequested += SelectedActorClip_onChangeRequested;

                _selectedClipBodyLayer = _selectedActorClip?.GetBodyLayer();

                if (_selectedClipBodyLayer != null)
                {
                    _snapSpacingStepHeightHandle = _activeScene.RequestHandleForStepHeightChange(_selectedActorClip);
                }

                // Hands metrics use a single layer: the left hand layer when present, else the
                // right one, or null when the clip reports no hands filters.
                _selectedClipHandsLayer = _selectedActorClip?.HasHandsFilters() == true
                    ? _selectedActorClip.GetLeftHandLayer() ?? _selectedActorClip.GetRightHandLayer()
                    : null;
            }

            UpdateFilters();
        }

        #region LOCOMOTION

        public void RequestSetLocomotionFilter(bool enableFilter)
        {
            _activeScene.RequestSetLocomotionFilter(_selectedActorClip, enableFilter);
            RequestPostProcessControllerUpdate();
            TrackBodyFilterToggledMetric(ActorBodyFilters.LOCOMOTION, enableFilter);
        }

        public void RequestSetElevationTracking(bool enable)
        {
            // Enabling without access opens the add-on panel and changes nothing, while disabling
            // is always passed through. Because UpdateFilters resets the snapshot,
            // canAccessElevationTracking is false whenever the clip has no body filters.
            if (enable && !_actorFiltersData.canAccessElevationTracking)
            {
                FloatingPanel
                    .Get<Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows.SmartsuitPro2RequiredFloatingPanel>(
                        FloatingPanelIdentity.COMMERCIAL_FLOWS_SMARTSUIT_PRO_2_ADDON_MODAL)
                    .OpenFromSource("elevation_tracking");
                return;
            }

            _activeScene.SetActiveSnapSpacing(_selectedActorClip, enable);
            RequestPostProcessControllerUpdate();
            _mixPanelTrackingManager.TrackElevationTrackingSnapspacingToggled(enable);
        }

        public void RequestUpdateStepHeight(float stepHeight)
        {
            if (_snapSpacingStepHeightHandle == null)
            {
                return;
            }

            // Called repeatedly while the value is being changed, with nothing committed or
            // tracked here. The STEP_HEIGHT bounds are not applied in this class.
            _snapSpacingStepHeightHandle.UpdateContinuous(stepHeight);
        }

        public void RequestCommitStepHeight(float stepHeight)
        {
            if (_snapSpacingStepHeightHandle == null)
            {
                return;
            }

            // Sends the final value through the same handle before committing, so the given
            // stepHeight is applied even if no continuous update came first.
            RequestUpdateStepHeight(stepHeight);
            _snapSpacingStepHeightHandle.Commit();
            RequestPostProcessControllerUpdate();
            _mixPanelTrackingManager.TrackElevationTrackingSnapspacingValueChanged(_actorFiltersData.stepHeight);
        }

        #endregion

        public void RequestSetTreadmillFilter(bool enableFilter)
        {
            // Unlike the locomotion and elevation requests, the treadmill, toe bend and knee pop
            // toggles request no post-process update here.
            _activeScene.SetTreadmillConstraint(_selectedActorClip, enableFilter, _logger);
            TrackBodyFilterToggledMetric(ActorBodyFilters.TREADMILL, enableFilter);
        }

        public void RequestSetToeBendFilter(bool enableFilter)
        {
            _activeScene.SetToeBendConstraint(_selectedActorClip, enableFilter, _logger);
            TrackBodyFilterToggledMetric(ActorBodyFilters.TOEBEND, enableFilter);
        }

        public void RequestSetKneePopFilter(bool enableFilter)
        {
            _activeScene.SetKneePopFilterState(_selectedActorClip, enableFilter);
            TrackBodyFilterToggledMetric(ActorBodyFilters.KNEEPOP, enableFilter);
        }

        public void RequestSetHandsSmoothingFilter(bool enableFilter)
        {
            // UpdateFilters sets availability only for live clips that have hands filters, so on
            // any other clip this toggle is ignored.
            if (!_actorFiltersData.IsHandsSmoothingFilterAvailable)
            {
                return;
            }

            // The choice is applied to the device, then stored in the preferences and saved, so
            // the constructor restores it next time.
            WifiManager.SetHandsSmoothingEnabled(enableFilter);
            playerPrefs.IsHandsSmoothingEnabled = enableFilter;
            playerPrefs.Save();
            TrackHandFilterToggledMetric(ActorHandsFilters.SMOOTHING, enableFilter);
            // Resending the same snapshot is enough to refresh the view, because
            // IsHandsSmoothingFilterEnabled reads the preference directly rather than holding a
            // copy.
            View.SetActorFiltersData(_actorFiltersData);
        }

        private void RequestPostProcessControllerUpdate()
        {
            if (_selectedActorClip.IsLiveClip())
            {
                return; // live clips does not have post process controllers to trigger changes
            }

            // Passes the cached body layer, a default-constructed TimeRangeLong and false to the
            // scene's post-process controller.
            _activeScene.postProcessController.ChangeRequest(_selectedClipBodyLayer, new TimeRangeLong(), false);
        }

        private void UpdateFilters()
        {
            // Resetting to default makes every flag not set below false. For example, a clip with
            // only hands filters yields HasHandsFilters true, IsHandsSmoothingFilterAvailable
            // equal to IsLiveClip(), and every body flag false.
            _actorFiltersData = default;
            if (_selectedActorClip?.HasBodyFilters() == true)
            {
                _actorFiltersData.HasBodyFilters = true;
                UpdateLocomotionFilter();
                // The clip writes its availability and enabled flags straight into the snapshot
                // through out arguments. This needs them to be fields, not properties.
                _selectedActorClip.GetTreadmillConstraintStatus(out _actorFiltersData.isTreadmillFilterAvailable, out _actorFiltersData.isTreadmillFilterEnabled);
                _selectedActorClip.GetToeBendConstraintStatus(out _actorFiltersData.isToeBendFilterAvailable, out _actorFiltersData.isToeBendFilterEnabled);
            }
            if (_selectedActorClip?.HasHandsFilters() == true)
            {
                _actorFiltersData.HasHandsFilters = true;
                _actorFiltersData.IsHandsSmoothingFilterAvailable = _selectedActorClip.IsLiveClip();
            }
            if (_selectedActorClip?.HasFaceFilters() == true)
            {
                _actorFiltersData.HasFaceFilters = true;
            }
            View.SetActorFiltersData(_actorFiltersData);
        }

        private void UpdateLocomotionFilter()
        {
            // Copies all the locomotion-derived values from a single GetLocomotionData call,
            // including knee pop, elevation tracking access and step height.
            var locomotionData = _selectedActorClip.GetLocomotionData();
            _actorFiltersData.IsLocomotionFilterAvailable = locomotionData.IsLocomotionAvailable;
            _actorFiltersData.isLocomotionFilterEnabled = locomotionData.IsLocomotionEnabled;
            _actorFiltersData.isKneePopFilterAvailable = locomotionData.IsKneePopFilterAvailable;
            _actorFiltersData.isKneePopFilterEnabled = locomotionData.IsKneePopFilterEnabled;
            _actorFiltersData.isElevationTrackingAvailable = locomotionData.IsElevationTrackingAvailable;
            _actorFiltersData.canAccessElevationTracking = locomotionData.CanAccessElevationTracking;
            _actorFiltersData.isElevationTrackingEnabled = locomotionData.IsElevationTrackingEnabled;
            _actorFiltersData.stepHeight = locomotionData.StepHeight;
        }

        private void TrackBodyFilterToggledMetric(ActorBodyFilters filterType, bool enabled)
        {
            // Throws when the body layer holds no live input component. The scene change has
            // already been requested by then, so the filter is set even though the caller sees the
            // exception.
            if (!_selectedClipBodyLayer.TryGetFirstLayerLiveInputComponent(out BaseLiveInputComponent liveInputComponent))
            {
                throw new InvalidOperationException($"Could not find any {typeof(BaseLiveInputComponent)} in layer {_selectedClipBodyLayer.GetType()}");
            }

            _mixPanelTrackingManager.TrackBodyFilterToggled(filterType, enabled, liveInputComponent);
        }

        private void TrackHandFilterToggledMetric(ActorHandsFilters filterType, bool enabled)
        {
            // Looks specifically for a SmartglovesComponent in the cached hands layer and throws
            // if none is found, after smoothing has already been applied and saved.
            if (!_selectedClipHandsLayer.TryGetFirstLayerLiveInputComponent(out SmartglovesComponent liveInputComponent))
            {
                throw new InvalidOperationException($"Could not find any {typeof(BaseLiveInputComponent)} in layer {_selectedClipHandsLayer.GetType()}");
            }

            _mixPanelTrackingManager.TrackHandsFilterToggled(filterType, enabled, liveInputComponent);
        }
    }

    /// <summary>
    /// A value type, so the view receives a copy each time. Only IsHandsSmoothingFilterEnabled
    /// reflects later changes, since it reads the stored preference on each access.
    /// </summary>
    public struct ActorFiltersData
    {
        public bool HasBodyFilters;
        public bool HasHandsFilters;
        public bool HasFaceFilters;

        public bool isLocomotionFilterEnabled;
        public bool IsLocomotionFilterAvailable;

        public bool isTreadmillFilterEnabled;
        public bool isTreadmillFilterAvailable;

        public bool isToeBendFilterEnabled;
        public bool isToeBendFilterAvailable;

        public bool isKneePopFilterEnabled;
        public bool isKneePopFilterAvailable;

        public bool isElevationTrackingEnabled;
        public bool isElevationTrackingAvailable;
        public bool canAccessElevationTracking;
        public float stepHeight;

        public readonly bool IsHandsSmoothingFilterEnabled => playerPrefs.IsHandsSmoothingEnabled;

        /// <summary>
        /// True only when the selected clip has hands filters and is a live clip.
        /// </summary>
        public bool IsHandsSmoothingFilterAvailable;

        /// <summary>
        /// Bounds for step height, 0.1 to 0.5. They are declared here but the presenter does not
        /// enforce them.
        /// </summary>
        public const float STEP_HEIGHT_MIN_VALUE = .1f;
        public const float STEP_HEIGHT_MAX_VALUE = .5f;

    }
}
