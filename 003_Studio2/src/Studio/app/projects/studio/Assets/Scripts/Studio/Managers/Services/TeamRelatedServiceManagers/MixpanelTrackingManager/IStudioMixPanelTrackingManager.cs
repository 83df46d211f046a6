/*
 * Defines the analytics contract the studio calls to report user, device and content activity to
 * Mixpanel, together with the small data types it needs. MixpanelExportData bundles export counts,
 * options and world data for TrackExportClips, while GenericMixpanelEvents covers events sent with
 * no payload, each tagged with a Description holding its snake_case event name. Most tracking
 * methods return void, but TrackUserLogOut, TrackSessionEnd and TrackLiveProductionMetric return
 * Task so callers can await them. Argument order differs between method groups, so check each
 * signature before passing before and after values.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Exporters;
using Entities.Helper;
using Entities.Helper.Enums;
using EntityTypes.Enums;
using Jalvorix.Smartsuit.Studio;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using JalvorixSession;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.FileAPI.Team;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Payload for TrackExportClips; being a struct it is copied when passed, but Options is an
    /// IExportOptions reference, so every copy still points at the same options object.
    /// </summary>
    public struct MixpanelExportData {
		/// <summary>
		/// Clip and motion counts are plain ints and stay zero if a caller leaves them unset.
		/// </summary>
		public int ClipsCount;
		public int MotionsCount;
		public IExportOptions Options;
		public MixpanelWorldData WorldData;
	}
    
    /// <summary>
    /// Feature identifiers with explicit, non-contiguous values (2, 7, 11, 20 and others are
    /// absent); the integer is what any stored or compared value means, so a new member needs a
    /// number not already used.
    /// </summary>
    public enum DevelopmentFeatureItemsEnum {
		/// <summary>
		/// UsbDeviceFunctions is 1, so the enum's default value 0 matches no named member.
		/// </summary>
		UsbDeviceFunctions	= 1,
		Characterize		= 3,
		ConvertToTeamAsset	= 4,
		RetargetBake		= 5,
		HiddenSceneOptions	= 6,
		CreateAssetLight	= 8,
		CreateAssetCamera	= 9,
		CreateAssetProp		= 10,
		GraphPanel			= 12,
		TeamLibraryAssets	= 13,
		HideEntitiesHierarchy = 14,
		DebugPanel			= 15,
		LiveInputDebugInfo	= 16,
		FreeformTranslateGizmo = 17,
		RotateGizmo			= 18,
		TransformSpaceSelection = 19,
		SceneViewLibrariesSelector = 21,
		SceneCollaborators	= 22,
		SceneHistory		= 23,
		GltfExport			= 24,
		AssetCount			= 26,
		BuildVersionOverlay	= 27,
		SceneClipDurationLimitation = 32,
		EntityComponentGizmos = 33
	}

    /// <summary>
    /// Events reported without extra properties; each Description string holds the snake_case event
    /// name. The first fifteen members take implicit values 0 to 14, after which values are
    /// explicit and skip numbers such as 15, 17, 22 and 35.
    /// </summary>
    public enum GenericMixpanelEvents
    {
	    [System.ComponentModel.Description("studio_started")] 	
	    STUDIO_STARTED,
	    [System.ComponentModel.Description("forgot_password_clicked")]
		FORGOT_PASSWORD_CLICKED, 
	    [System.ComponentModel.Description("signup_clicked")]
		SIGNUP_CLICKED, 
	    [System.ComponentModel.Description("studio_settings_opened")]
		STUDIO_SETTINGS_OPENED, 
	    [System.ComponentModel.Description("recording_countdown_stopped")]
		RECORDING_COUNTDOWN_STOPPED, 
	    [System.ComponentModel.Description("locomotion_reset")]
		LOCOMOTION_RESET, 
	    [System.ComponentModel.Description("remote_app_connected_initialized")]
		REMOTE_APP_CONNECTION_INITIALIZED, 
		[System.ComponentModel.Description("remote_app_connection_established")]
	    REMOTE_APP_CONNECTION_ESTABLISHED,
	    [System.ComponentModel.Description("team_dropdown_opened")]
		TEAM_DROPDOWN_OPENED, 
		[System.ComponentModel.Description("footlock_segment_moved")]
		FOOTLOCK_SEGMENT_MOVED,
		[System.ComponentModel.Description("footlock_segment_resized")]
		FOOTLOCK_SEGMENT_RESIZED,
		[System.ComponentModel.Description("footlock_segment_created")]
		FOOTLOCK_SEGMENT_CREATED,
		[System.ComponentModel.Description("footlock_segment_deleted")]
		FOOTLOCK_SEGMENT_DELETED,
		[System.ComponentModel.Description("onboarding_shown")]
		ONBOARDING_SHOWN,
		[System.ComponentModel.Description("studio_settings_reset")]
		STUDIO_SETTINGS_RESET,
		/// <summary>
		/// Explicit values begin here; STUDIO_SETTINGS_RESET above is implicitly 14, so 15 belongs
		/// to no member.
		/// </summary>
		[System.ComponentModel.Description("help_and_support_opened")]
		HELP_AND_SUPPORT_OPENED = 16,
		[System.ComponentModel.Description("keyboard_shortcuts_panel_opened")]
		KEYBOARD_SHORTCUTS_PANEL_OPENED = 18,
		[System.ComponentModel.Description("clip_folder_created")]
		CLIP_FOLDER_CREATED = 19,
		[System.ComponentModel.Description("multiclip_editing_active_clip_changed")]
		MULTICLIP_EDITING_ACTIVE_CLIP_CHANGED = 20,
		[System.ComponentModel.Description("calibration_tutorial_video_opened")]
		CALIBRATION_TUTORIAL_VIDEO_OPENED = 21,
		[System.ComponentModel.Description("actor_added_from_preset")]
		ACTOR_ADDED_FROM_PRESET = 23,
		[System.ComponentModel.Description("actor_preset_added")]
		ACTOR_PRESET_ADDED = 24,
		[System.ComponentModel.Description("actor_preset_removed")]
		ACTOR_PRESET_REMOVED = 25,
		[System.ComponentModel.Description("change_team")]
		CHANGE_TEAM = 26,
		[System.ComponentModel.Description("calibration_recommendation_shown")]
		CALIBRATION_RECOMMENDATION_SHOWN = 27,
		[System.ComponentModel.Description("calibration_recommendation_used")]
		CALIBRATION_RECOMMENDATION_USED = 28,
		[System.ComponentModel.Description("actor_preset_edited")]
		ACTOR_PRESET_EDITED = 29,
		[System.ComponentModel.Description("scene_renamed")]
		SCENE_RENAMED = 30,
		[System.ComponentModel.Description("project_renamed")]
		PROJECT_RENAMED = 31,
		/// <summary>
		/// Member name and Description differ: the event string is library_results_page_changed,
		/// not a search form.
		/// </summary>
		[System.ComponentModel.Description("library_results_page_changed")]
		SEARCH_PAGE_CHANGED = 32,
		/// <summary>
		/// Likewise, the event string here is cart_topup_balance_clicked.
		/// </summary>
		[System.ComponentModel.Description("cart_topup_balance_clicked")]
		TOP_UP_BALANCE_CLICKED = 33,
		[System.ComponentModel.Description("cart_opened")]
		CART_OPENED = 34,
		[System.ComponentModel.Description("offline_license_expired")]
		OFFLINE_LICENSE_EXPIRED = 36,
		[System.ComponentModel.Description("copy_scene")]
		COPY_SCENE = 39,
		[System.ComponentModel.Description("usb_device_log_file_requested")]
		USB_DEVICE_LOG_FILE_REQUESTED = 41,
		[System.ComponentModel.Description("import_character_panel_opened")]
		IMPORT_CHARACTER_PANEL_OPENED = 44,
		[System.ComponentModel.Description("devices_list_opened")]
		DEVICES_LIST_OPENED = 46,
		[System.ComponentModel.Description("remote_app_connection_rejected")]
		REMOTE_APP_CONNECTION_REJECTED = 47,
		[System.ComponentModel.Description("coil_pro_potential_firmware_update_panel_shown")]
		COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL_SHOWN = 48,
    }

    public interface IStudioMixPanelTrackingManager
    {
        void Initialize(SystemInfo operatingSystem);

		/// <summary>
		/// Reports one of the payload-free GenericMixpanelEvents members by value.
		/// </summary>
		void TrackGenericEvent(GenericMixpanelEvents genericEvent);
        
		void TrackLoginFailed(string resultMessage);
		void TrackLoginClicked(string loginType);
		void TrackSessionStart();
		/// <summary>
		/// Returns a Task, unlike the login calls beside it, so a caller can await the log-out
		/// event before continuing.
		/// </summary>
		System.Threading.Tasks.Task TrackUserLogOut();
		/// <summary>
		/// Also a Task, letting a caller wait for the session-end event to be handled before
		/// proceeding.
		/// </summary>
		System.Threading.Tasks.Task TrackSessionEnd();
		void TrackUserPlanEntitlementsLoaded(IPlanEntitlements entitlements);
		
		void TrackCameraStateChange(string view);
	    
		/// <summary>
		/// Argument order is changed values first, then original values, then the panel mode.
		/// </summary>
		void TrackActorProfileUpdated(ActorProfileData changedValues, ActorProfileData originalValues, ActorProfilePanelMode panelMode);
	    
		/// <summary>
		/// Takes the success flag, the calibration request arguments and the CoilProComponent
		/// involved.
		/// </summary>
		void TrackCalibrationPerformed(bool calibrationSuccessful, CalibrationRequestArgs calibrationArgs, CoilProComponent coilProComponent);
		void TrackActorCalibrated(NewtonComponent newtonComponent, CommandAPICalibrationInput input);

		void TrackGraphPanelToggle(bool graphPanelOpen);
		/// <summary>
		/// Receives the MixpanelExportData struct defined above, by value.
		/// </summary>
		void TrackExportClips(MixpanelExportData data);
		
		/// <summary>
		/// Start takes a whole data bundle, whereas stop, add and delete below take only the
		/// LiveStreamingTarget.
		/// </summary>
		void TrackLiveStreamStart(MixpanelLivestreamingData data);
		void TrackLiveStreamStop(LiveStreamingTarget target);
		void TrackLiveStreamConnectionAdded(LiveStreamingTarget target);
		void TrackLiveStreamConnectionDeleted(LiveStreamingTarget target);

		void TrackRecordingStarted(int countdownLength);
		/// <summary>
		/// Two flags record whether the clip got a custom name and whether it was recorded into a
		/// folder.
		/// </summary>
		void TrackRecordingStopped(IClipPlayer clipPlayer, bool customClipName, bool recordedInFolder);
		void TrackClipRecorded(AnimationClip clip);

		void TrackBoostModeToggled(bool isBoostModeOn);
	    
		void TrackLiveInputDeviceConnected(IDevice device);
		void TrackLiveActionConnected(UILiveInput uiLiveInput);
		void TrackLiveInputDevicePaired(BaseLiveInputComponent liveInputComponent);

		// Changes to the visibility of hierarchies on the Scene View user interface   
		void TrackAssetVisibilityChanged(EntityType entityType, EntityVisibilityState visibilityFrom, EntityVisibilityState visibilityTo);
		/// <summary>
		/// Same from-then-to order as the asset visibility call above, but with MeshVisibilityState
		/// values.
		/// </summary>
		void TrackMeshVisibilityChanged(EntityType entityType, MeshVisibilityState visibilityFrom, MeshVisibilityState visibilityTo);

		/// <summary>
		/// Body and hand filter calls take a BaseLiveInputComponent, while the face filter calls
		/// further down take an IInputDevice.
		/// </summary>
		void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled, BaseLiveInputComponent device);
		void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled, BaseLiveInputComponent device);
		void TrackElevationTrackingSnapspacingToggled(bool enabled);
		/// <summary>
		/// stepHeight is a float whose unit the signature does not state.
		/// </summary>
		void TrackElevationTrackingSnapspacingValueChanged(float stepHeight);
		/// <summary>
		/// customNetworkName is passed as a separate flag next to the NetworkSettingsInput.
		/// </summary>
		void TrackWifiSettingsApplied(IUSBDevice device, NetworkSettingsInput networkSettingsInput, bool customNetworkName);
		/// <summary>
		/// Hub and sensor update requests share one shape: the USB device and an isUpgrade flag.
		/// </summary>
		void TrackHubFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade);
		void TrackSensorFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade);
		/// <summary>
		/// Hub and sensor each get an updated flag followed by from and to FirmwareVersion values,
		/// with the hub group first.
		/// </summary>
		void TrackFirmwareUpdated(IUSBDevice device, 
			bool hubFwUpdated, FirmwareVersion hubFwFrom, FirmwareVersion hubFwTo, 
			bool sensorFwUpdated, FirmwareVersion sensorFwFrom, FirmwareVersion sensorFwTo);

		/// <summary>
		/// modalType comes before source here, but after action in TrackPaywallModalUserAction.
		/// </summary>
		void TrackPaywallModalShown(PaywallModalType modalType, string source);

		void TrackPaywallModalUserAction(string action, PaywallModalType modalType);

		void TrackFaceCaptureTrialActivated(bool result, string errorMessage);

		void TrackUpgradeButtonClicked(string sourcePanel);

		void TrackDashboardProjectViewed(ProjectId projectId);
		void TrackDashboardProjectCreated();
		void TrackDashboardProjectDeleted();
		/// <summary>
		/// Viewed and opened calls carry ids and a source, while the created and deleted calls take
		/// no arguments.
		/// </summary>
		void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource);
		void TrackDashboardSceneCreated();
		void TrackDashboardSceneDeleted();
		/// <summary>
		/// Both the promo name and its url are passed as plain strings.
		/// </summary>
		void TrackDashboardHomePromoTileClicked(string promoName, string url);
		void TrackDashboardTeamDropdownButtonClicked(string buttonClicked);

		/// <summary>
		/// version is passed as a string, not as a parsed version type.
		/// </summary>
		void TrackWhatsNewEntryClicked(string version, string url);

		/// <summary>
		/// Clip timeline calls identify the clip by Guid and describe spans with TimeRangeLong.
		/// </summary>
		void TrackClipVisibleRangeChanged(Guid clipGuid, TimeRangeLong visibleArea);
		/// <summary>
		/// Order is new range then old range, the reverse of the from-then-to order used by the
		/// visibility calls.
		/// </summary>
		void TrackClipLayerMoved(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange);
		void TrackClipLayerResized(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange);

		/// <summary>
		/// answers maps strings to strings; trigger is a UserRatingActions value.
		/// </summary>
		void TrackUserRatingSurvey(Dictionary<string, string> answers, UserRatingActions trigger);
		
		void TrackCommandAPICalled(string functionCalled);
		
		void TrackShortcutActionFired(string shortcutActionName);

		void TrackOnboardingButtonClicked(string onboardingButton);

		void TrackHeaderUserDropdownButtonClicked(string buttonClicked);
		
		void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked);
		void TrackHelpLinkClicked(HelpArticles helpArticle, string helpUrl);

		void TrackClipFolderDeleted(bool alsoDeleteContent);
		void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder);

		void TrackRecordedClipRating(IClipPlayer clipPlayer, bool positiveRating);

		void TrackSampleSceneCopied(string sceneName);

		/// <summary>
		/// props is optional and defaults to null, so callers with no extra properties can omit it.
		/// </summary>
		void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex, Dictionary<string, object> props = null);

		void TrackUSBCommandError(USBCommandException exception);

		/// <summary>
		/// errorUrl is optional and defaults to null.
		/// </summary>
		void TrackErrorMessageButtonPressed(string errorCode, string buttonType, string errorUrl = null);

		void TrackDeviceRenamed(IDevice device);

		/// <summary>
		/// Failure tracking carries the asset and exception; timing takes milliseconds, an
		/// operation label and a result flag.
		/// </summary>
		void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error);
		void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult);

		/// <summary>
		/// Size is whole megabytes and polygons an int count; failureReason defaults to null when
		/// omitted.
		/// </summary>
		void TrackCharacterImportAttempted(int fileSizeMb, int filePolygonCount, string bonemapFormat, bool hasTexture, string failureReason = null);

		void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled);
		
		void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value);

		/// <summary>
		/// Actor and character are both identified only by Guid.
		/// </summary>
		void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid);

		void TrackEntityTransformChanged(EntityType entityType, TransformType transformType);

		void TrackPaginatedModalShown(FloatingPanelIdentity panel, PaginatedModalPage page);

		void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel, PaginatedModalPage page);

		/// <summary>
		/// Carries the target page object plus both page numbers, from before to.
		/// </summary>
		void TrackPaginatedModalPageChanged(FloatingPanelIdentity panel, PaginatedModalPage toPage, int fromPageNumber, int toPageNumber);

		void TrackCoilProUseCustomHeightToggled(bool useCustomHeight);

		/// <summary>
		/// The value is in centimetres, as the parameter name states.
		/// </summary>
		void TrackCoilProCustomHeightValueChanged(float customHeightValueCm);

		void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible);

		void TrackCoilProCeilingMountedToggled(bool isCeilingMounted);

		void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled, IInputDevice device);

		/// <summary>
		/// valueFrom comes before valueTo, matching the visibility calls' from-then-to order.
		/// </summary>
		void TrackFaceModifierValueChanged(ActorFaceModifiers faceModifier, float valueFrom, float valueTo, IInputDevice device);

		void TrackFaceFilterValuesReset(ActorFaceFilters faceFiltersReset, IInputDevice device);

		void TrackLibraryTextSearchUsed(string query, int resultAmount, LibraryType libraryType);
		
		void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName, LibraryType libraryType);
		
		/// <summary>
		/// libraryType is a string here, while the search calls above take a LibraryType enum.
		/// </summary>
		void TrackLibraryAssetViewed(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData, string libraryType);
		
		void TrackLibraryAssetDownloaded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData);
		
		void TrackMotionLibraryCategoryViewed(string category);
		
		void TrackMotionLibraryPublisherPageViewed(string publisher);
		
		void TrackCartItemAdded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData);
		
		void TrackCartItemRemoved(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData);
		
		/// <summary>
		/// totalPrice is a single int for the whole list of purchased items.
		/// </summary>
		void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice);

		void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue);

		void TrackMocopiPortChanged(UpdateType changeType);

		/// <summary>
		/// Takes a free-form event name and property dictionary and returns a Task, unlike the
		/// enum-based generic event call.
		/// </summary>
		System.Threading.Tasks.Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties);

		/// <summary>
		/// Receives the left and right glove devices, in that order.
		/// </summary>
		void TrackSmartgloveInvalidPair(ISmartgloveDevice leftSg, ISmartgloveDevice rightSg);

		/// <summary>
		/// Shown and button-clicked popup calls both take a fully qualified GenericPopups value.
		/// </summary>
		void TrackGenericPopupShown(Studio2.Scripts.UI.Elements.GenericPopups popup);

		void TrackGenericPopupButtonClicked(Studio2.Scripts.UI.Elements.GenericPopups popup);
	}
}
