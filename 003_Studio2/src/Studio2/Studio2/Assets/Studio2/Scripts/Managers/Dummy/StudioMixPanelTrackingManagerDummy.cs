/*
 * Implements the studio tracking interface with members that accept each event's arguments and
 * then discard them. The rest of the program can report analytics through the interface, but
 * nothing is collected or sent. The class has no fields, so there is no shared state and no
 * required call order, and Initialize need not run before any Track method. The void methods
 * return immediately. The three Task-returning methods hand back a task that is already completed,
 * so awaiting callers continue at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using EntityTypes.Enums;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.FileAPI.Team;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI.Elements;
using Studio2.Scripts.UI.MessageBox;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.UserRatingView;
using System;
using JalvorixSession;
using JalvorixSession.models;
using static JalvorixSession.models.MotionLibraryAssetViewData;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace Assets.Studio2.Scripts.Managers.Dummy
{
    /// <summary>
    /// All public analytics entry points are no-ops.
    /// </summary>
    public class StudioMixPanelTrackingManagerDummy : IStudioMixPanelTrackingManager
    {
        /// <summary>
        /// Nothing from systemInfo is kept. Because the class holds no state, skipping this call
        /// changes nothing about any later Track call.
        /// </summary>
        public void Initialize(SystemInfo systemInfo)
        {
        }

        /// <summary>
        /// The generic event value is never examined, so any enum value is accepted silently,
        /// including one outside the defined members.
        /// </summary>
        public void TrackGenericEvent(GenericMixpanelEvents genericEvent)
        {
        }

        /// <summary>
        /// Neither login method reads its string, so null or empty messages and login types pass
        /// without error.
        /// </summary>
        public void TrackLoginFailed(string resultMessage)
        {
        }

        public void TrackLoginClicked(string loginType)
        {
        }

        /// <summary>
        /// Session start opens nothing here. A later TrackSessionEnd therefore has no matching
        /// state to close, and it succeeds whether or not this method ran.
        /// </summary>
        public void TrackSessionStart()
        {
        }

        /// <summary>
        /// Task.FromResult(true) builds a Task&lt;bool&gt; that is already complete with the value
        /// true. It is returned as a plain Task, so awaiting it yields no value and finishes at
        /// once, even during logout.
        /// </summary>
        public Task TrackUserLogOut() => Task.FromResult(true);

        /// <summary>
        /// Also returns a completed task, so ending the session twice, or without a start,
        /// completes the same way.
        /// </summary>
        public Task TrackSessionEnd() => Task.FromResult(true);

        public void TrackUserPlanEntitlementsLoaded(IPlanEntitlements entitlements)
        {
        }

        public void TrackCameraStateChange(string view)
        {
        }

        /// <summary>
        /// Both profile snapshots and the panel mode are ignored. No comparison between changed and
        /// original values takes place, so identical or null snapshots behave the same.
        /// </summary>
        public void TrackActorProfileUpdated(
            ActorProfileData changedValues,
            ActorProfileData originalValues,
            ActorProfilePanelMode panelMode)
        {
        }

        /// <summary>
        /// The success flag and the calibration arguments are discarded whether calibration
        /// succeeded or failed. The component reference is not stored anywhere in this class.
        /// </summary>
        public void TrackCalibrationPerformed(
            bool calibrationSuccessful,
            CalibrationRequestArgs calibrationArgs,
            CoilProComponent coilProComponent)
        {
        }

        public void TrackActorCalibrated(NewtonComponent newtonComponent, CommandAPICalibrationInput input)
        {
        }

        public void TrackGraphPanelToggle(bool graphPanelOpen)
        {
        }

        public void TrackExportClips(MixpanelExportData exportData)
        {
        }

        public void TrackLiveStreamStart(MixpanelLivestreamingData data)
        {
        }

        public void TrackLiveStreamStop(LiveStreamingTarget target)
        {
        }

        public void TrackLiveStreamConnectionAdded(LiveStreamingTarget target)
        {
        }

        public void TrackLiveStreamConnectionDeleted(LiveStreamingTarget target)
        {
        }

        /// <summary>
        /// Any countdown length is accepted, including zero or negative values, because the
        /// parameter is never read.
        /// </summary>
        public void TrackRecordingStarted(int countdownLength)
        {
        }

        /// <summary>
        /// The clip player is not queried, so this method raises nothing even if the player has
        /// been cleared before the call.
        /// </summary>
        public void TrackRecordingStopped(IClipPlayer clipPlayer, bool customClipName, bool recordedInFolder)
        {
        }

        public void TrackClipRecorded(AnimationClip clip)
        {
        }

        public void TrackBoostModeToggled(bool isBoostModeOn)
        {
        }

        public void TrackLiveInputDeviceConnected(IDevice device)
        {
        }

        public void TrackLiveActionConnected(UILiveInput liveInput)
        {
        }

        public void TrackLiveInputDevicePaired(BaseLiveInputComponent liveInputComponent)
        {
        }

        public void TrackAssetVisibilityChanged(
            EntityType entityType,
            EntityVisibilityState visibilityFrom,
            EntityVisibilityState visibilityTo)
        {
        }

        public void TrackMeshVisibilityChanged(
            EntityType entityType,
            MeshVisibilityState visibilityFrom,
            MeshVisibilityState visibilityTo)
        {
        }

        public void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled, BaseLiveInputComponent device)
        {
        }

        public void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled, BaseLiveInputComponent device)
        {
        }

        public void TrackWifiSettingsApplied(
            IUSBDevice device,
            NetworkSettingsInput networkSettingsInput,
            bool customNetworkName)
        {
        }

        public void TrackHubFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade)
        {
        }

        public void TrackSensorFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade)
        {
        }

        /// <summary>
        /// Seven firmware arguments arrive and none is compared. A from/to pair with equal
        /// versions, or a false update flag with versions supplied, is treated like any other call.
        /// </summary>
        public void TrackFirmwareUpdated(
            IUSBDevice device,
            bool hubFwUpdated,
            FirmwareVersion hubFwFrom,
            FirmwareVersion hubFwTo,
            bool sensorFwUpdated,
            FirmwareVersion sensorFwFrom,
            FirmwareVersion sensorFwTo)
        {
        }

        /// <summary>
        /// Paywall calls receive only their modal type and their source or action strings. Nothing
        /// is recorded, so no count of shown modals builds up across calls.
        /// </summary>
        public void TrackPaywallModalShown(PaywallModalType modalType, string source)
        {
        }

        public void TrackPaywallModalUserAction(string action, PaywallModalType modalType)
        {
        }

        public void TrackFaceCaptureTrialActivated(bool result, string errorMessage)
        {
        }

        public void TrackUpgradeButtonClicked(string sourcePanel)
        {
        }

        public void TrackDashboardProjectViewed(ProjectId projectId)
        {
        }

        public void TrackDashboardProjectCreated()
        {
        }

        public void TrackDashboardProjectDeleted()
        {
        }

        public void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource)
        {
        }

        public void TrackDashboardSceneCreated()
        {
        }

        public void TrackDashboardSceneDeleted()
        {
        }

        public void TrackDashboardHomePromoTileClicked(string eventName, string url)
        {
        }

        public void TrackDashboardTeamDropdownButtonClicked(string buttonClicked)
        {
        }

        public void TrackWhatsNewEntryClicked(string version, string url)
        {
        }

        /// <summary>
        /// Time ranges for clip visibility, moves and resizes are not validated, so an empty range
        /// or one whose end precedes its start is accepted.
        /// </summary>
        public void TrackClipVisibleRangeChanged(Guid clipGuid, TimeRangeLong visibleArea)
        {
        }

        public void TrackClipLayerMoved(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
        }

        public void TrackClipLayerResized(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
        }

        /// <summary>
        /// The answers dictionary is neither enumerated nor copied, so the caller may keep changing
        /// it after the call.
        /// </summary>
        public void TrackUserRatingSurvey(Dictionary<string, string> answers, UserRatingActions trigger)
        {
        }

        public void TrackCommandAPICalled(string functionCalled)
        {
        }

        public void TrackShortcutActionFired(string shortcutActionName)
        {
        }

        public void TrackOnboardingButtonClicked(string onboardingButton)
        {
        }

        public void TrackHeaderUserDropdownButtonClicked(string buttonClicked)
        {
        }

        public void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked)
        {
        }

        public void TrackHelpLinkClicked(HelpArticles helpArticle, string helpUrl)
        {
        }

        public void TrackClipFolderDeleted(bool alsoDeleteContent)
        {
        }

        public void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder)
        {
        }

        public void TrackElevationTrackingSnapspacingToggled(bool enabled)
        {
        }

        public void TrackElevationTrackingSnapspacingValueChanged(float stepHeight)
        {
        }

        public void TrackRecordedClipRating(IClipPlayer clipPlayer, bool positiveRating)
        {
        }

        public void TrackCalibrationTutorialVideoPopupShown()
        {
        }

        public void TrackCalibrationTutorialVideoPopupClicked()
        {
        }

        public void TrackSampleSceneCopied(string sceneName)
        {
        }

        /// <summary>
        /// The exception and the property dictionary are dropped. Error reporting through this
        /// class therefore never rethrows or logs anything, and a null exception is accepted.
        /// </summary>
        public void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex, Dictionary<string, object> props)
        {
        }

        public void TrackUSBCommandError(USBCommandException exception)
        {
        }

        /// <summary>
        /// errorUrl defaults to null, so callers may omit it. Its value makes no difference because
        /// the body is empty.
        /// </summary>
        public void TrackErrorMessageButtonPressed(string errorCode, string buttonType, string errorUrl = null)
        {
        }

        public void TrackDeviceRenamed(IDevice device)
        {
        }

        /// <summary>
        /// Sync errors are swallowed here: neither the asset nor the exception is stored or
        /// rethrown.
        /// </summary>
        public void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error)
        {
        }

        /// <summary>
        /// A resultAmount of zero, meaning a search with no hits, is handled the same as any other
        /// count.
        /// </summary>
        public void TrackLibraryTextSearchUsed(string query, int resultAmount, LibraryType libraryType)
        {
        }

        public void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName, LibraryType libraryType)
        {
        }

        public void TrackMotionLibraryPublisherPageViewed(string publisher)
        {
        }

        public void TrackMotionLibraryCategoryViewed(string category)
        {
        }

        public void TrackLibraryAssetViewed(MolibAssetMetaData assetMetaData, string assetType)
        {
        }

        public void TrackLibraryAssetDownloaded(MolibAssetMetaData assetMetaData)
        {
        }

        public void TrackCartItemAdded(MolibAssetMetaData assetMetaData)
        {
        }

        public void TrackCartItemRemoved(MolibAssetMetaData assetMetaData)
        {
        }

        /// <summary>
        /// The purchased item list is not summed and totalPrice is not checked. An empty list, or a
        /// price that disagrees with the items, is accepted.
        /// </summary>
        public void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice)
        {
        }

        /// <summary>
        /// Unlike the other two Task methods, this one spells out the type argument. The result is
        /// the same completed task, so awaiting callers never wait.
        /// </summary>
        public Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties)
        {
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// timeTakenInMillis is a long and is never converted, so a value beyond int range is still
        /// accepted.
        /// </summary>
        public void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult)
        {
        }

        /// <summary>
        /// failureReason defaults to null, which lets a successful import omit it. Size, polygon
        /// count and texture flag are not read either way.
        /// </summary>
        public void TrackCharacterImportAttempted(
            int fileSizeMb,
            int filePolygonCount,
            string bonemapFormat,
            bool hasTexture,
            string failureReason = null)
        {
        }

        public void TrackRetargetedCharactedConfigured()
        {
        }

        public void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled)
        {
        }

        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value)
        {
        }

        public void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid)
        {
        }

        public void TrackEntityTransformChanged(EntityType entityType, TransformType transformType)
        {
        }

        public void TrackPaginatedModalShown(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
        }

        public void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
        }

        /// <summary>
        /// The page numbers are not checked against each other, so a change where fromPageNumber
        /// equals toPageNumber is accepted.
        /// </summary>
        public void TrackPaginatedModalPageChanged(
            FloatingPanelIdentity panel,
            PaginatedModalPage toPage,
            int fromPageNumber,
            int toPageNumber)
        {
        }

        public void TrackCoilProUseCustomHeightToggled(bool useCustomHeight)
        {
        }

        public void TrackCoilProCustomHeightValueChanged(float customHeightValue)
        {
        }

        public void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible)
        {
        }

        public void TrackCoilProCeilingMountedToggled(bool isCeilingMounted)
        {
        }

        /// <summary>
        /// Both glove references may be null or the same device, because the pair is never
        /// compared.
        /// </summary>
        public void TrackSmartgloveInvalidPair(
            ISmartgloveDevice leftSg,
            ISmartgloveDevice rightSg)
        {
        }

        public void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled, IInputDevice device)
        {
        }

        /// <summary>
        /// valueFrom and valueTo are not compared, so a change to the same value still returns
        /// normally.
        /// </summary>
        public void TrackFaceModifierValueChanged(
            ActorFaceModifiers faceModifier,
            float valueFrom,
            float valueTo,
            IInputDevice device)
        {
        }

        public void TrackFaceFilterValuesReset(ActorFaceFilters faceFiltersReset, IInputDevice device)
        {
        }

        public void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue)
        {
        }

        public void TrackMocopiPortChanged(UpdateType changeType)
        {
        }

        public void TrackGenericPopupShown(GenericPopups popup)
        {
        }

        /// <summary>
        /// The popup identity is not read, so shown and clicked calls need not be paired or made in
        /// any order.
        /// </summary>
        public void TrackGenericPopupButtonClicked(GenericPopups popup)
        {
        }
    }
}
