/*
 * Connects the loaded scene to the studio's views. When the scene manager reports a load, the
 * scene is handed to a set of per-type handlers (actors, characters, clips, folders, live inputs,
 * generic entities, coil devices). Outliner items are then built for every root entity, folder,
 * clip and live action, and the presenter subscribes to the world's collection, pairing,
 * retargeting and recording events. An unload reverses this and empties every handler. Selection,
 * camera follow, the active clip and motion (isolation mode) and the recording-allowed state are
 * shared state kept here and re-derived after each change, then re-broadcast through the public
 * events. Most public requests dereference _activeScene with the null-forgiving operator, so they
 * are meant to be called only while a scene is loaded.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using DeviceLibrary;
using Entities;
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events.LiveInputEvents;
using Entities.Events.WorldEvents;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Clock;
using Entities.Helper.Enums;
using Entities.Persistence.IWorld;
using Entities.Persistence.Notifications;
using EntityTypes;
using EntityTypes.Enums;
using EntityTypes.Folders;
using MathNet.Numerics;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.URPUtility;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;
using UnityEngine;
using ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode;
using AnimationClip = Entities.Animation.AnimationClip;
using Vector3 = System.Numerics.Vector3;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Awake creates every handler, and the scene-load handler depends on all of them. Most public
    /// methods forward a UI request to the active scene or a handler. The scene's own events then
    /// flow back through the private handlers below, which update the outliner items and raise this
    /// class's events.
    /// </summary>
    public class ScenePresenter : InjectableMonoBehaviour
    {
        /// <summary>
        /// Awake assigns this field, so a later instance's Awake replaces an earlier one.
        /// </summary>
        public static ScenePresenter instance = null!; //just here for convenience
        
        /// <summary>
        /// Fallback for the FeatureFlags.MaxSceneClipsDurationSeconds setting read in Awake. The
        /// limit applies to the summed layer duration of all clips in the scene.
        /// </summary>
        private const int MAX_SCENE_CLIPS_DURATION_SECONDS = 1800; //30 Min
        /// <summary>
        /// Raised with the new scene after a load and with null after an unload, so subscribers
        /// must treat null as "no scene".
        /// </summary>
        public event EventHandler<IStudioScene?>? onSceneLoaded;
        public event EventHandler<ActiveClipChangedEventArgs>? onActiveClipChanged;
        public event EventHandler<ActiveMotionChangedEventArgs>? onActiveMotionChanged;
        public event EventHandler<UpdateClipLengthLimitEventArgs>? onUpdateClipLengthLimit;
        public event EventHandler<ItemFolderChangedEventArgs>? onItemFolderChanged;
        /// <summary>
        /// Raised after UpdateSelectedItemRelationships has redrawn outlines for the selection and
        /// its secondary selections.
        /// </summary>
        public event EventHandler? onRelationshipsNeedUpdate;
        public event EventHandler<UIInputDeviceBase>? onInputDeviceStateChanged;
        public event EventHandler<RecordingAllowedStateChangedEventArgs>? onRecordingAllowedStateChanged;
        public event EventHandler<UIActor>? onCoilProActorStateChanged;
        public event EventHandler<ActorRetargetingChangedEventArgs>? onActorRetargetingChanged;
        public event EventHandler<LiveInputPairArgs>? onActorPairingChanged;
        public event EventHandler<ClipMotionTargetActorChangedEventArgs>? onClipMotionTargetActorChanged;
        public event EventHandler<RequestCameraFollowArgs>? onRequestCameraFollow;
        public event EventHandler<SelectedSceneItemChangedEventArgs>? onSelectedSceneItemChanged;
        public event EventHandler<ISceneOutlinerItem>? onSceneOutlinerItemAdded;
        public event EventHandler<ISceneOutlinerItem>? onSceneOutlinerItemRemoved;

        /// <summary>
        /// Normally changed through SelectSceneItem, which also raises onSelectedSceneItemChanged.
        /// The scene unload assigns it directly.
        /// </summary>
        public ISceneOutlinerItem? SelectedSceneItem { get; private set; }
        /// <summary>
        /// Only items implementing IHasCameraFollow are stored. RequestCameraFollow keeps it in
        /// step with each item's SetIsFollowedByCamera flag.
        /// </summary>
        public IHasCameraFollow? CurrentCameraFollowItem { get; private set; }
        public bool IsCameraFollowActive => CurrentCameraFollowItem != null;
        /// <summary>
        /// Recomputed by CheckAndSetIsReadyToRecord. Until the first computation it holds the
        /// enum's default value.
        /// </summary>
        public RecordingAllowedStates RecordingAllowedState { get; private set; }
        /// <summary>
        /// The handlers are created in InitializeScenePresenter during Awake and live as long as
        /// the presenter. Scene loads and unloads only rebind them to a scene and clear them.
        /// </summary>
        public ClipFolderHandler ClipFolderHandler { get; private set; } = null!;
        public ClipHandler ClipHandler { get; private set; } = null!;
        public ActorHandler ActorHandler { get; private set; } = null!;
        public CharacterHandler CharacterHandler { get; private set; } = null!;
        public LiveInputHandler LiveInputHandler { get; private set; } = null!;
        public GenericEntityHandler GenericEntityHandler { get; private set; } = null!;
        public CoilProHandler CoilProHandler { get; private set; } = null!;
        public SceneDeviceChecker SceneDeviceChecker { get; private set; } = null!;
        public SceneStateChecker SceneStateChecker { get; private set; } = null!;
        /// <summary>
        /// Reads false whenever no animator controller is set, which is the case between an unload
        /// and the next load.
        /// </summary>
        public bool IsRecording => _worldAnimationControllerEventVariable.Value?.isRecording ?? false;
        /// <summary>
        /// A non-null value means isolation mode; see _isInIsolationMode. It is set and cleared
        /// only through the world's onSetActiveClip and onClearActiveClip events, or by the unload.
        /// </summary>
        public IClipPlayer? ActiveClip { get; private set; }

        /// <summary>
        /// Looked up through ClipHandler on every access, so it returns null once the UI clip has
        /// been removed even if ActiveClip still holds the player.
        /// </summary>
        public UIClip? ActiveUIClip =>
            ActiveClip == null ? null : ClipHandler.GetUIClipWithGuid(ActiveClip.guid);

        public AnimationClip? ActiveMotion { get; private set; }

        public UIClipMotion? ActiveUIClipMotion =>
            ActiveMotion == null ? null : ClipHandler.GetUIClipMotionWithGuid(ActiveMotion.guid);

        /// <summary>
        /// Filled and emptied by ClipHandler_onClipSelectedForExportChanged as clips are ticked or
        /// unticked for export. It is cleared on scene unload.
        /// </summary>
        public readonly EventList<UIClip> ClipsToExport = new();

        /// <summary>
        /// Tokens returned by SetupKeyboardShortcuts. They are released and the list is cleared on
        /// unload, so the next load does not register the same shortcuts a second time.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new();

        public const int RECORDING_WARNING_AFTER_SECONDS = 300; // 5 Min

        /// <summary>
        /// This field and _recordingContext exist only between RequestRecord and the matching
        /// RequestStopRecord. The finally block there resets both to null.
        /// </summary>
        private RecordingStatisticsMetric? _recordingStatisticsMetric;
        private RecordingContext? _recordingContext;

        [StudioInject(StudioInjectionKey.IInputPairingManager)] private readonly IInputPairingManager _inputPairingManager = null!;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)] readonly ISceneManager _sceneManager = null!;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager = null!;
        [StudioInject(StudioInjectionKey.ILoginAPI)] private readonly ILoginAPI _loginAPI = null!;
        /// <summary>
        /// Shared holder for the scene's animator controller. The scene load fills it and the
        /// unload pauses the controller and sets it back to null.
        /// </summary>
        [StudioInject(StudioInjectionKey.WorldAnimatorController)] private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable = null!;

        private IStudioScene? _activeScene;
        private bool _hasActiveScene => _activeScene != null;
        /// <summary>
        /// Set by UpdateTotalSceneClipsDuration. It is forced to false whenever no scene is loaded
        /// or the limitation's isVisible flag is true.
        /// </summary>
        private bool _hasExceededMaxSceneClipsDuration;
        /// <summary>
        /// Isolation mode is defined purely by whether an active clip exists; no separate flag is
        /// kept.
        /// </summary>
        private bool _isInIsolationMode => ActiveClip != null;
        private ILogger _logger = null!;

        /// <summary>
        /// Stays 0 until Awake reads the setting. It is used as a divisor for the fill amount in
        /// UpdateTotalSceneClipsDuration.
        /// </summary>
        private float _maxSceneClipsDurationSeconds = 0.0f;

        private ConfirmationDialogPanel? _mConfirmationDialogPanel;

        /// <summary>
        /// Keeps the first non-null result of FloatingPanel.Get and fetches the panel again
        /// whenever the cached reference compares equal to null.
        /// </summary>
        private ConfirmationDialogPanel _confirmationDialogPanel => //lazy init to work with differing unity editor hot reloads
            _mConfirmationDialogPanel = _mConfirmationDialogPanel != null
                ? _mConfirmationDialogPanel
                : FloatingPanel.Get<ConfirmationDialogPanel>(FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL);

        /// <summary>
        /// The scene-manager subscriptions are made here, and the handlers that the load event
        /// needs are built straight afterwards in InitializeScenePresenter.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ScenePresenter>();

            // Selection highlighting depends on outline post-processing (see
            // ShowOutlineForISceneElement), so it is enabled when it is not already on.
            if (!UrpPostProcessUtility.OutlineEffectsEnabled)
                UrpPostProcessUtility.EnableOutlineEffects();

            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

            InitializeScenePresenter();

            // Turning the duration limitation on or off recalculates the clip-duration limit
            // immediately.
            HideFeaturesManager.sceneClipDurationLimitation.isVisible.onValueChanged += SceneClipDurationLimitation_onValueChanged;
            // A setting overrides the 1800-second default. For example, a configured 3600 allows
            // 60 minutes of clips per scene.
            _maxSceneClipsDurationSeconds = Jalvorix.Configuration.SettingsManager.Current.GetValue("FeatureFlags.MaxSceneClipsDurationSeconds", MAX_SCENE_CLIPS_DURATION_SECONDS);
        }

        /// <summary>
        /// Detaches from the scene manager and the limitation flag and empties every handler. The
        /// live input handler and the state checker are disposed rather than cleared.
        /// </summary>
        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            ActorHandler.ClearActorDictionaries();
            LiveInputHandler.Dispose();
            ClipHandler.ClearClipDictionaries();
            ClipFolderHandler.ClearClipFolderDictionaries();
            GenericEntityHandler.ClearEntityDictionaries();
            CoilProHandler.ClearDictionaries();
            SceneStateChecker.Dispose();
            HideFeaturesManager.sceneClipDurationLimitation.isVisible.onValueChanged -= SceneClipDurationLimitation_onValueChanged;
        }

        /// <summary>
        /// SceneStateChecker is given the CoilProHandler instance, so it must be constructed after
        /// that handler. ActorHandler receives the injected pairing manager, so injection must have
        /// completed by then.
        /// </summary>
        private void InitializeScenePresenter()
        {
            ActorHandler = new ActorHandler(_inputPairingManager);
            CharacterHandler = new CharacterHandler();
            ClipHandler = new ClipHandler();
            ClipFolderHandler = new ClipFolderHandler();
            LiveInputHandler = new LiveInputHandler(_mixPanelTrackingManager);
            GenericEntityHandler = new GenericEntityHandler();
            CoilProHandler = new CoilProHandler();
            SceneDeviceChecker = new SceneDeviceChecker(_mixPanelTrackingManager);
            SceneStateChecker = new SceneStateChecker(CoilProHandler);
        }

        /// <summary>
        /// Valid only in isolation mode: a null ActiveClip throws. The event carries both the
        /// animation clip and its UI counterpart, looked up by guid through ActiveUIClipMotion.
        /// </summary>
        public void SetActiveMotion(AnimationClip motion)
        {
            if (ActiveClip == null)
                throw new NullReferenceException("Trying to set an active motion with ActiveClip being null");

            ActiveMotion = motion;
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.MULTICLIP_EDITING_ACTIVE_CLIP_CHANGED);
            onActiveMotionChanged?.Invoke(this, new ActiveMotionChangedEventArgs(ActiveMotion, ActiveUIClipMotion));
        }

        /// <summary>
        /// When a set of recorded entities is given, the selection is moved to the first of them
        /// unless it is already among them. With nothing selected, selectedEntity is null and
        /// cannot match, so the first recorded entity is selected. A null set leaves the selection
        /// alone; the recording-stopped handler uses that.
        /// </summary>
        public void SetIsRecording(bool isRecording, IEnumerable<Entity>? entitiesBeingRecorded)
        {
            if (entitiesBeingRecorded != null)
            {
                TryGetSelectedEntity(out var selectedEntity);

                if (!entitiesBeingRecorded.Contains(selectedEntity))
                    // Select an entity that is currently being recorded
                    SelectSceneItem(entitiesBeingRecorded.FirstOrDefault());
            }

            StudioUIManager.uiContextManager.SetIsRecording(isRecording);
            EntityVisualizer.Instance.SetRecordingVisibility(isRecording, entitiesBeingRecorded);
        }

        /// <summary>
        /// The countdown reuses the recording visuals. It passes the entities of the world's
        /// recordable clips (with a null argument to GetRecordableClips) as the set being recorded.
        /// </summary>
        public void SetIsRecordingCountdownActive(bool isRecordingCountdownActive)
        {
            SetIsRecording(
                isRecordingCountdownActive,
                _activeScene!.world.GetRecordableClips(null).GetClipEntities());
        }

        /// <summary>
        /// Only items that map to an entity (actors, characters, coil devices, generic entities)
        /// get an outline. Clips, folders and live inputs are skipped without error.
        /// </summary>
        public void ShowOutlineForISceneElement(ISceneOutlinerItem item)
        {
            if (TryGetEntityFromSceneItem(item, out var entity))
                EntityVisualizer.Instance.SetOutlineStateForEntity(entity, true);
        }

        /// <summary>
        /// Dispatches on the item type to the handler that owns that kind of row. Item types
        /// without a case, such as CoilPro, are ignored and nothing is renamed.
        /// </summary>
        public void RenameEntryRequest(RenameEntryArgs renameEntryArgs)
        {
            switch (renameEntryArgs.Entry.ItemType)
            {
                case SceneElementType.Actor:
                {
                    ActorHandler.RenameEntityInScene(renameEntryArgs);
                    break;
                }
                case SceneElementType.Character:
                {
                    CharacterHandler.RenameEntityInScene(renameEntryArgs);
                    break;
                }
                case SceneElementType.Clip:
                {
                    ClipHandler.RenameClipInScene(renameEntryArgs);
                    break;
                }
                case SceneElementType.LiveInput:
                {
                    LiveInputHandler.RenameLiveInputInScene(renameEntryArgs);
                    break;
                }
                case SceneElementType.Folder:
                {
                    ClipFolderHandler.RenameClipFolderInScene(renameEntryArgs);
                    break;
                }
                case SceneElementType.GenericEntity:
                {
                    GenericEntityHandler.RenameEntityInScene(renameEntryArgs);
                    break;
                }
            }
        }

        /// <summary>
        /// Reselecting the current item returns early, so no duplicate change event is raised.
        /// Otherwise the sequence is: update transform handles, select the entity in the
        /// visualizer, redraw outlines, then raise the event with both the new and the previous
        /// item. A null item clears the selection.
        /// </summary>
        public void SelectSceneItem(ISceneOutlinerItem item)
        {
            if (SelectedSceneItem == item)
                return;

            var previouslySelectedItem = SelectedSceneItem;

            SelectedSceneItem = item;

            SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene!);
            
            var selectedEntity = GetEntityFromSceneItem(SelectedSceneItem);

            EntityVisualizer.Instance.SelectEntity(selectedEntity);
            
            UpdateSelectedItemRelationships();
            
            onSelectedSceneItemChanged?.Invoke(this,new SelectedSceneItemChangedEventArgs(SelectedSceneItem, previouslySelectedItem, selectedEntity));
        }

        /// <summary>
        /// All outlines are cleared first. Then only the selection and its secondary selections are
        /// re-outlined, so highlights from the previous selection never linger.
        /// </summary>
        private void UpdateSelectedItemRelationships()
        {
            EntityVisualizer.Instance.DisableOutlineForEveryEntity();

            if (SelectedSceneItem != null)
            {
                ShowOutlineForISceneElement(SelectedSceneItem);

                foreach (var secondarySelection in SelectedSceneItem.GetSecondarySelections())
                    ShowOutlineForISceneElement(secondarySelection);
            }

            onRelationshipsNeedUpdate?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Maps through entity.root, so picking a child entity selects the outliner row of its root
        /// entity.
        /// </summary>
        public void SelectSceneItem(Entity entity)
        {
            var sceneItem = GetSceneOutlinerItemFromEntity(entity.root);

            SelectSceneItem(sceneItem);
        }

        /// <summary>
        /// The null is cast so that the ISceneOutlinerItem overload is chosen rather than the
        /// Entity overload.
        /// </summary>
        public void ClearSceneItemSelection()
        {
            SelectSceneItem((ISceneOutlinerItem)null!);
        }

        /// <summary>
        /// Routes to the handler that owns the item type. The clip handler also receives the
        /// scene's folders and UI actors. NotDefined is ignored, and any other unlisted type
        /// throws.
        /// </summary>
        public void RequestContextMenu(ISceneOutlinerItem sceneLeftPanelItem)
        {
            switch (sceneLeftPanelItem.ItemType)
            {
                case SceneElementType.Actor:
                    ActorHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.Character:
                    CharacterHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.Clip:
                    ClipHandler.GetContextMenuItems(
                        sceneLeftPanelItem,
                        ClipFolderHandler.GetFoldersInScene(),
                        ActorHandler.GetUIActorsInScene());
                    break;
                case SceneElementType.LiveInput:
                    LiveInputHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.CoilPro:
                    CoilProHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.Folder:
                    ClipFolderHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.GenericEntity:
                    GenericEntityHandler.GetContextMenuItems(sceneLeftPanelItem);
                    break;
                case SceneElementType.NotDefined:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Pairs the item with its entity. Items without an entity pass a null entity.
        /// </summary>
        public void RequestCameraFollow(ISceneOutlinerItem item)
        {
            RequestCameraFollow(new RequestCameraFollowArgs(item, GetEntityFromSceneItem(item)));
        }

        /// <summary>
        /// Asking to follow the item already followed does nothing; with nothing followed, a null
        /// request is also a no-op. The old item's flag is cleared before the new one's is set, so
        /// at most one item is flagged by this method. Items without IHasCameraFollow end the
        /// follow but still raise the event with the requested item.
        /// </summary>
        public void RequestCameraFollow(RequestCameraFollowArgs args)
        {
            if (CurrentCameraFollowItem == args.SceneItemToFollow)
                return;

            if (CurrentCameraFollowItem != null)
            {
                CurrentCameraFollowItem.SetIsFollowedByCamera(false);
                CurrentCameraFollowItem = null;
            }

            if (args.SceneItemToFollow is IHasCameraFollow hasCameraFollow)
            {
                CurrentCameraFollowItem = hasCameraFollow;
                CurrentCameraFollowItem.SetIsFollowedByCamera(true);
            }
            
            onRequestCameraFollow?.Invoke(this, args);
        }

        public void RequestCameraFollowSelectedItem()
        {
            // With nothing selected this behaves like RequestStopCameraFollow.
            RequestCameraFollow(SelectedSceneItem);
        }
        
        public void RequestStopCameraFollow()
        {
            // Following null clears the current follow, and the event is raised with a null item.
            RequestCameraFollow((ISceneOutlinerItem)null!);
        }

        /// <summary>
        /// Resolves the actor entity from the row's guid and opens the profile panel in editing
        /// mode for it.
        /// </summary>
        public void RequestOpenActorEditPanel(ISceneOutlinerItem actor)
        {
            var actorEntity = ActorHandler.GetEntityFromGuid(actor.Guid);

            FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL)
                .OpenActorEdit(actorEntity, ActorProfilePanelMode.EDITING_ACTOR);
        }

        /// <summary>
        /// The identifier is the trimmed name with each space replaced by an underscore, while the
        /// display name is passed unchanged. For example, " My Takes " gives the identifier
        /// "My_Takes" and the name " My Takes ". Only the space character is replaced.
        /// </summary>
        public async Task RequestCreateFolder(string folderName)
        {
            var folderIdentifier = folderName.Trim();
            folderIdentifier = folderIdentifier.Replace(' ', '_');

            await _activeScene!.CreateFolder(folderName, folderIdentifier, FolderCategory.Clips);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CLIP_FOLDER_CREATED);
        }

        /// <summary>
        /// True when any actor-type entity in the scene reports that its NewtonComponent needs
        /// calibration. Each such entity is assumed to carry that component.
        /// </summary>
        public bool SceneActorsRequireCalibration() => 
            ActorHandler.GetActorsInScene().Any(x =>
                x.GetEntityType() == EntityType.Actor &&
                x.GetComponent<NewtonComponent>().NeedsCalibration());

        /// <summary>
        /// Starts the statistics metric and keeps a recording context for RequestStopRecord. If the
        /// selected row is a folder, the new clip's folder is set to that folder's id; any other
        /// selection leaves FolderId null.
        /// </summary>
        public async Task<bool> RequestRecord(TimeLong time, string? clipName)
        {
            _recordingStatisticsMetric = LiveProductionMetricFactory.InitiateNewRecordingStatisticsMetric(
                StudioRuntimeUnity.activeSceneId,
                _activeScene!.world);

            _recordingContext = new RecordingContext
            {
                CustomClipName = clipName,
                FolderId = null
            };

            if (SelectedSceneItem != null && SelectedSceneItem.ItemType == SceneElementType.Folder)
                _recordingContext.FolderId = ClipFolderHandler.GetStudioFolderWithGuid(SelectedSceneItem.Guid).folderId;

            return await _worldAnimationControllerEventVariable.Value.Record(time, clipName, _recordingContext);
        }

        /// <summary>
        /// Statistics measuring stops before the controller finishes the recording. On success,
        /// both metrics are completed and the clips are tracked. On failure, the error is logged,
        /// both metrics are failed or aborted, and the exception is rethrown. Either way the
        /// finally block clears the metric and context. A null result gives Guid.Empty.
        /// </summary>
        public async Task<Guid> RequestStopRecord(TimeLong stopTimestamp, IProgress<float> progress, bool setActiveClip)
        {
            _recordingStatisticsMetric?.StopMeasuring();

            var finishRecordingMetric = LiveProductionMetricFactory.InitiateNewFinishRecordingMetric(_activeScene!.sceneId);
            IClipPlayer? result = null;

            try
            {
                result = await _worldAnimationControllerEventVariable.Value.StopRecording(stopTimestamp, progress, false, setActiveClip);

                finishRecordingMetric.Succeeded(result);
                _recordingStatisticsMetric?.CompleteAndPost(result);

                TrackRecordedClipMetrics(result, _recordingContext!);

                // With setActiveClip set, the newly recorded clip player is also made the world's
                // active clip.
                if (setActiveClip)
                    _activeScene.world.SetActiveClip(result);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to stop recording in {Scene}", _activeScene.sceneId);
                finishRecordingMetric.Failed(e);
                _recordingStatisticsMetric?.Abort();
                throw;
            }
            finally
            {
                _recordingStatisticsMetric = null;
                _recordingContext = null;
            }

            return result?.guid ?? Guid.Empty;
        }

        /// <summary>
        /// Tracks one event per clip in the player, then one stop event. Its two flags report
        /// whether a non-blank custom name was given and whether a folder was chosen.
        /// </summary>
        private void TrackRecordedClipMetrics(IClipPlayer clipPlayer, RecordingContext context)
        {
            foreach (var clip in clipPlayer.GetClips())
                _mixPanelTrackingManager.TrackClipRecorded(clip);

            _mixPanelTrackingManager.TrackRecordingStopped(
                clipPlayer,
                !string.IsNullOrWhiteSpace(context.CustomClipName),
                context.FolderId != null);
        }

        /// <summary>
        /// Both fields are cleared before UpdateActiveClipState runs, so the refresh sees
        /// non-isolation mode.
        /// </summary>
        private void ClearActiveClip()
        {
            ActiveClip = null;
            ActiveMotion = null;
            UpdateActiveClipState();
        }

        /// <summary>
        /// Entering or staying in isolation subscribes to time updates, so coil connected state
        /// follows playback of the active clip. Leaving isolation unsubscribes and marks every UI
        /// clip inactive. Actor interactivity, isolation visibility and coil state are then
        /// recomputed for the current ActiveClip.
        /// </summary>
        private void UpdateActiveClipState()
        {
            if (_isInIsolationMode)
            {
                if (_worldAnimationControllerEventVariable.Value != null)
                    _worldAnimationControllerEventVariable.Value.onTimeUpdated += WorldAnimationController_onTimeUpdated;
            }
            else
            {
                if (_worldAnimationControllerEventVariable.Value != null)
                    _worldAnimationControllerEventVariable.Value.onTimeUpdated -= WorldAnimationController_onTimeUpdated;
                
                foreach (var uiClip in ClipHandler.GetUIClipList())
                    uiClip.SetIsClipActive(false);
            }

            // In isolation only actors taking part in the active clip stay interactable. Outside
            // isolation every actor is interactable.
            foreach (var uiActor in ActorHandler.GetUIActorsInScene())
            {
                uiActor.SetIsInteractable(
                    ActiveClip == null ||
                    ActiveClip.IsEntityWithGuidInClip(uiActor.Guid));
            }

            StudioUIManager.uiContextManager.SetIsInClipIsolationMode(_isInIsolationMode);
            EntityVisualizer.Instance.SetIsolationModeVisibility(_isInIsolationMode, ActiveClip);
            CoilProHandler.UpdateCoilsConnectedState(ActiveClip);
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();

            // Each active-clip change clears the selection, and the transform handles are then
            // re-evaluated for that cleared selection.
            ClearSceneItemSelection();

            SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene!);

            // Runs after the reset loop above, so in isolation exactly the active clip's row ends
            // up marked active.
            var activeClip = _isInIsolationMode
                ? ClipHandler.GetUIClipWithGuid(ActiveClip!.guid)
                : null;

            activeClip?.SetIsClipActive(true);

            onActiveClipChanged?.Invoke(this, new ActiveClipChangedEventArgs(activeClip, ActiveClip, ActiveMotion, ActiveUIClipMotion));
        }

        /// <summary>
        /// The order matters. The controller and clock are set first, and each handler is bound to
        /// the scene before CreateEntriesOnSceneLoad, which builds rows through the handlers. The
        /// Resolve steps run only once all rows exist, because they look up characters and live
        /// inputs by guid. Scene events are subscribed after the initial build, so the existing
        /// content is not added twice by item-added events.
        /// </summary>
        private void SceneManager_onSceneLoaded(object? sender, IStudioScene e)
        {
            _activeScene = e;

            _worldAnimationControllerEventVariable.Value = _activeScene.worldAnimatorController;
            _worldAnimationControllerEventVariable.Value.SetClock(UnityClock.instance);

            StudioUIManager.config.OnSceneLoaded();
            EntityVisualizer.Instance.LoadScene(_activeScene);

            ClipFolderHandler.SetActiveScene(_activeScene);
            ClipHandler.SetActiveScene(_activeScene);
            ActorHandler.SetActiveScene(_activeScene);
            CharacterHandler.SetActiveScene(_activeScene);
            LiveInputHandler.SetActiveScene(_activeScene);
            GenericEntityHandler.SetActiveScene(_activeScene);
            CoilProHandler.SetActiveScene(_activeScene);

            CreateEntriesOnSceneLoad();

            ResolveActors();
            ResolveCharacters();
            ResolveClips();
            UpdateActiveClipState();
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();

            SubscribeToSceneEvents();
            UpdateTotalSceneClipsDuration();
            CheckAndSetIsReadyToRecord();
            SetupKeyboardShortcuts();

            // Handler events are attached only after the initial resolve, so the loading work does
            // not trigger recording-state or coil refreshes for each item.
            ActorHandler.onVisibilityChanged += ActorHandler_onVisibilityChanged;
            CharacterHandler.onVisibilityChanged += CharacterHandler_onVisibilityChanged;
            LiveInputHandler.onCoilProConnectedStateChanged += LiveInputHandler_onCoilProConnectedStateChanged;
            LiveInputHandler.onLiveStateChanged += LiveInputHandler_onLiveStateChanged;
            CoilProHandler.onLiveStateChanged += CoilProHandler_onLiveStateChanged;
            ClipHandler.onClipMotionChanged += ClipHandler_onClipMotionChanged;
            ClipHandler.onClipSelectedForExportChanged += ClipHandler_onClipSelectedForExportChanged;
            SceneStateChecker.HasActiveScene = true;

            onSceneLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// The unload mirrors the load: shortcuts and handler events are detached first.
        /// ClearActiveClip runs while the handlers still hold their rows, so UI clips and actors
        /// can still be reset before the dictionaries are emptied.
        /// </summary>
        private void SceneManager_onSceneUnloaded(object? sender, string e)
        {
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
            ActorHandler.onVisibilityChanged -= ActorHandler_onVisibilityChanged;
            CharacterHandler.onVisibilityChanged -= CharacterHandler_onVisibilityChanged;
            LiveInputHandler.onCoilProConnectedStateChanged -= LiveInputHandler_onCoilProConnectedStateChanged;
            LiveInputHandler.onLiveStateChanged -= LiveInputHandler_onLiveStateChanged;
            CoilProHandler.onLiveStateChanged -= CoilProHandler_onLiveStateChanged;
            ClipHandler.onClipMotionChanged -= ClipHandler_onClipMotionChanged;
            ClipHandler.onClipSelectedForExportChanged -= ClipHandler_onClipSelectedForExportChanged;

            ClearActiveClip();

            StudioUIManager.config.OnSceneUnloaded();
            EntityVisualizer.Instance.UnloadScene();

            ClipsToExport.Clear();

            // Each handler is cleared and then unbound from the scene with SetActiveScene(null).
            ClipFolderHandler.ClearClipFolderDictionaries();
            ClipFolderHandler.SetActiveScene(null);

            ActorHandler.ClearActorDictionaries();
            ActorHandler.SetActiveScene(null);

            ClipHandler.ClearClipDictionaries();
            ClipHandler.SetActiveScene(null);

            LiveInputHandler.ClearLiveInputDictionaries();
            LiveInputHandler.SetActiveScene(null);

            CharacterHandler.ClearEntityDictionaries();
            CharacterHandler.SetActiveScene(null);

            GenericEntityHandler.ClearEntityDictionaries();
            GenericEntityHandler.SetActiveScene(null);

            CoilProHandler.ClearDictionaries();
            CoilProHandler.SetActiveScene(null);

            SceneStateChecker.HasActiveScene = false;

            SelectedSceneItem?.TryClearTransformHandles();
            SelectedSceneItem = null;
            RequestStopCameraFollow();

            // World and scene events are detached only when a scene was set, and _activeScene is
            // set to null afterwards, because UnsubscribeFromSceneEvents needs the scene
            // reference.
            if (_hasActiveScene)
            {
                UnsubscribeFromSceneEvents();
                _activeScene = null;
            }

            // The controller is paused before the shared holder is emptied, and IsRecording then
            // reads false.
            _worldAnimationControllerEventVariable.Value.Pause();
            _worldAnimationControllerEventVariable.Value = null;

            // A null argument tells listeners of onSceneLoaded that no scene is loaded.
            onSceneLoaded?.Invoke(this, null);
        }

        /// <summary>
        /// Every subscription here has a matching removal in UnsubscribeFromSceneEvents. A handler
        /// added here without a removal would keep firing from the old scene after an unload.
        /// </summary>
        private void SubscribeToSceneEvents()
        {
            _activeScene!.world.onSetActiveClip += World_onSetActiveClip;
            _activeScene!.world.onClearActiveClip += World_onClearActiveClip;
            _activeScene!.world.RootEntities.onItemAdded += RootEntities_onItemAdded;
            _activeScene!.world.RootEntities.onItemRemoved += RootEntities_onItemRemoved;
            _activeScene!.ClipFolders.onItemAdded += ClipFolders_onItemAdded;
            _activeScene!.ClipFolders.onItemRemoved += ClipFolders_onItemRemoved;
            _activeScene.world.animation.sceneAnimationClips.onItemAdded += SceneAnimationClips_onItemAdded;
            _activeScene.world.animation.sceneAnimationClips.onItemRemoved += SceneAnimationClips_onItemRemoved;
            _activeScene!.world.onPairStatusUpdated += World_onPairStatusUpdated;
            _activeScene!.world.animation.sceneLiveActions.onItemAdded += SceneLiveActions_onItemAdded;
            _activeScene!.world.animation.sceneLiveActions.onItemRemoved += SceneLiveActions_onItemRemoved;
            _activeScene!.world.onRecordingStarted += World_onRecordingStarted;
            _activeScene!.world.onRecordingStopped += World_onRecordingStopped;
            _activeScene!.world.OnLiveActorClipAddCoil += World_OnLiveActorClipAddCoil;
            _activeScene!.onActorRetargetUpdated += ActiveScene_onActorRetargetUpdated;
            _activeScene!.onSceneElementFolderChangeArgs += ActiveScene_onSceneElementFolderChangeArgs;
        }

        /// <summary>
        /// Returns immediately without an active scene, because every line below dereferences it.
        /// </summary>
        private void UnsubscribeFromSceneEvents()
        {
            if (!_hasActiveScene)
                return;

            _activeScene!.world.onSetActiveClip -= World_onSetActiveClip;
            _activeScene!.world.onClearActiveClip -= World_onClearActiveClip;
            _activeScene!.world.RootEntities.onItemAdded -= RootEntities_onItemAdded;
            _activeScene!.world.RootEntities.onItemRemoved -= RootEntities_onItemRemoved;
            _activeScene!.ClipFolders.onItemAdded -= ClipFolders_onItemAdded;
            _activeScene!.ClipFolders.onItemRemoved -= ClipFolders_onItemRemoved;
            _activeScene.world.animation.sceneAnimationClips.onItemAdded -= SceneAnimationClips_onItemAdded;
            _activeScene.world.animation.sceneAnimationClips.onItemRemoved -= SceneAnimationClips_onItemRemoved;
            _activeScene!.world.onPairStatusUpdated -= World_onPairStatusUpdated;
            _activeScene!.world.animation.sceneLiveActions.onItemAdded -= SceneLiveActions_onItemAdded;
            _activeScene!.world.animation.sceneLiveActions.onItemRemoved -= SceneLiveActions_onItemRemoved;
            _activeScene!.world.onRecordingStarted -= World_onRecordingStarted;
            _activeScene!.world.onRecordingStopped -= World_onRecordingStopped;
            _activeScene!.world.OnLiveActorClipAddCoil -= World_OnLiveActorClipAddCoil;
            _activeScene!.onActorRetargetUpdated -= ActiveScene_onActorRetargetUpdated;
            _activeScene!.onSceneElementFolderChangeArgs -= ActiveScene_onSceneElementFolderChangeArgs;
        }

        /// <summary>
        /// Two back-navigation shortcuts leave isolation mode. Other shortcuts delete the selection
        /// and cycle its visibility. The tokens are stored so the unload can release them.
        /// </summary>
        private void SetupKeyboardShortcuts()
        {
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-backspace",
                DeselectActiveClip));

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-mouse",
                DeselectActiveClip));

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("delete",
                DeleteSelectedEntry));

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("change-visibility",
                CycleSelectedItemVisibilityState));
        }

        /// <summary>
        /// Routes through the scene; ActiveClip itself changes only when the world raises
        /// onSetActiveClip.
        /// </summary>
        public void SetActiveClip(UIClip clip)
        {
            _activeScene!.SetActiveClip(ClipHandler.GetIClipPlayerWithGuid(clip.Guid));
        }

        /// <summary>
        /// Does nothing outside isolation mode.
        /// </summary>
        public void DeselectActiveClip()
        {
            if (ActiveClip != null)
                _activeScene!.DeselectActiveClip();
        }

        /// <summary>
        /// Root entities are built first, so actor rows exist when clips are created with
        /// ActorHandler. Folders exist before ResolveClips moves clips into them. Clip and device
        /// root entities produce a null item, which is still passed on.
        /// </summary>
        private void CreateEntriesOnSceneLoad()
        {
            /* Create Entities */
            foreach (var entity in _activeScene!.world.RootEntities)
                OnSceneOutlinerItemAdded(ResolveCreateEntity(entity));

            /* Create Folders */
            foreach (var studioFolder in _activeScene.ClipFolders)
                OnSceneOutlinerItemAdded(ClipFolderHandler.CreateUIClipFolderFromStudioFolder(studioFolder, false));

            /* Create Clips */
            foreach (var iClipPlayer in _activeScene.world.animation.sceneAnimationClips)
                OnSceneOutlinerItemAdded(ClipHandler.CreateUIClipFromIClipPlayer(iClipPlayer, ActorHandler));

            /* Create LiveActions */
            foreach (var liveAction in _activeScene.world.animation.sceneLiveActions)
                OnSceneOutlinerItemAdded(LiveInputHandler.CreateUILiveInputFromBaseLiveAction(liveAction));
        }

        /// <summary>
        /// Runs once per load for every actor. It restores the retarget link to the character's
        /// row, re-pairs each device found on the actor, and copies the stored visibility to the
        /// row. It needs character and live input rows to exist already.
        /// </summary>
        private void ResolveActors()
        {
            foreach (var entity in ActorHandler.GetActorsInScene())
            {
                var uiActor = ActorHandler.GetUIActorWithGuid(entity.guid);

                if (RetargetingHelper.IsRetargetedToCharacter(
                        entity,
                        out _,
                        out var retargetedSkinSourceComponent))
                {
                    var characterEntity = retargetedSkinSourceComponent.target.component.entity;
                    var uiCharacter = CharacterHandler.GetUICharacterWithGuid(characterEntity.guid);
                    
                    var retargetingArgs = new RetargetingArgs(uiActor, uiCharacter, true);
                    RetargetEntry(retargetingArgs);
                }

                /*Pair Actors straight away in the application on load*/
                var liveActionGuids = new List<Guid>();
                var newtonComponent = entity.GetComponent<NewtonComponent>();

                if (newtonComponent.TryGetPairedBodyCapture(out var bodyCaptureDevice, false))
                    liveActionGuids.Add(bodyCaptureDevice.liveAction.guid);

                if (newtonComponent.TryGetPairedFaceCapture(out var faceCaptureDevice, false))
                    liveActionGuids.Add(faceCaptureDevice.liveAction.guid);

                if (newtonComponent.TryGetPairedSmartgloveLeft(out var leftSmartgloveDevice, false))
                    liveActionGuids.Add(leftSmartgloveDevice.liveAction.guid);

                if (newtonComponent.TryGetPairedSmartgloveRight(out var rightSmartgloveDevice, false))
                    liveActionGuids.Add(rightSmartgloveDevice.liveAction.guid);

                foreach (var liveAction in liveActionGuids)
                {
                    var inputDeviceArgs = new LiveInputPairArgs(LiveInputHandler.GetUIInputFromGuid(liveAction), uiActor, true);
                    PairEntries(inputDeviceArgs);
                }

                uiActor.SetVisibilityState(newtonComponent.animatableComponent.entityVisibilityState);
            }
        }

        private void ResolveCharacters()
        {
            CharacterHandler.UpdateVisibilityStateOfAllCharacters();
        }

        /// <summary>
        /// Clips recorded as belonging to a folder are moved under that folder's row. The rest stay
        /// at the outliner root.
        /// </summary>
        private void ResolveClips()
        {
            foreach (var clip in ClipHandler.GetClipsList())
            {
                var uiClip = ClipHandler.GetUIClipWithGuid(clip.guid);

                if (_activeScene!.IsInFolder(clip as ISceneElement, out var folderId))
                {
                    var folder = ClipFolderHandler.GetUIClipFolderFromStudioFolderId(folderId);
                    ChangeOutlinerItemFolder(uiClip, folder);
                }
            }
        }

        /// <summary>
        /// Inputs are resolved before actors, so the actors see coil attachments on the inputs that
        /// are already up to date.
        /// </summary>
        private void ResolveCoilPairedStatus()
        {
            foreach (var uiLiveInput in LiveInputHandler.GetUILiveInputsInScene())
                ResolveInputCoilPairedStatus(uiLiveInput);

            foreach (var uiActor in ActorHandler.GetUIActorsInScene())
                ResolveActorCoilPairedStatus(uiActor);
        }

        /// <summary>
        /// Only inputs with a SmartglovesComponent take part; others return unchanged. When the
        /// assigned coil has no UI device, neither attach nor detach happens, and the row keeps its
        /// previous state.
        /// </summary>
        public void ResolveInputCoilPairedStatus(UILiveInput liveInput)
        {
            var smartgloveComponent = LiveInputHandler.GetBaseLiveActionFromGuid(liveInput.Guid)
                .GetLiveInputComponent<SmartglovesComponent>();

            if (smartgloveComponent == null)
                return;

            if (smartgloveComponent.TryGetAssignedCoilPro(out var coilProComponent))
            {
                if (CoilProHandler.TryGetUICoilDeviceWithGuid(coilProComponent.entity.guid, out var uiCoilDevice))
                    liveInput.AttachCoil(uiCoilDevice);
            }
            else
            {
                liveInput.DetachCoil();
            }
        }

        /// <summary>
        /// Throws when the actor lacks a NewtonComponent. The UI is updated only when it differs
        /// from the entity: a different attached coil is attached, a stale attachment is detached,
        /// and a live-state mismatch is refreshed. For example, a row showing coil A while the
        /// entity reports coil B attaches B and raises the event once.
        /// </summary>
        public void ResolveActorCoilPairedStatus(UIActor uiActor)
        {
            var entity = ActorHandler.GetEntityFromGuid(uiActor.Guid);

            if (!entity.TryGetComponent(out NewtonComponent newtonComponent))
                throw new InvalidOperationException($"{typeof(NewtonComponent)} not found in Entity {entity.name}");

            var updatedPairingState = false;

            if (CoilProHelper.IsCoilProAttached(newtonComponent, out var coilProComponent))
            {
                if (CoilProHandler.TryGetUICoilDeviceWithGuid(coilProComponent.entity.guid, out var uiCoilDevice) &&
                    uiActor.AttachedCoil != uiCoilDevice)
                {
                    uiActor.AttachCoil(uiCoilDevice);
                    updatedPairingState = true;
                }
            }
            else if (uiActor.IsCoilProAttached)
            {
                uiActor.DetachCoil();
                updatedPairingState = true;
            }

            if (uiActor.AttachedCoil != null &&
                uiActor.IsAttachedCoilLive != CoilProHelper.IsCoilProConnected(newtonComponent, out _))
            {
                uiActor.RaiseOnValueUpdated();
                updatedPairingState = true;
            }

            if (updatedPairingState)
            {
                SceneTransformHelper.TrySetTransformHandles(uiActor, _activeScene!);
                onCoilProActorStateChanged?.Invoke(this, uiActor);
            }
        }

        /// <summary>
        /// Returns early when the scene has no coil devices. In isolation, only the gloves on the
        /// active ActorClip's hand layers are affected; any other motion type gives an empty list.
        /// Outside isolation, the gloves paired to coil-connected actors are used. Every coil
        /// device receives the same list.
        /// </summary>
        private void ResolveCoilVisualization()
        {
            if (!CoilProHandler.HasCoilDevices())
                return;

            var affectedSmartGloveComponents = new List<SmartglovesComponent>();

            if (ActiveClip != null)
            {
                if (ActiveMotion is ActorClip actorClip)
                {
                    var leftHand = actorClip.GetLeftHandLayerEntity();

                    if (leftHand != null)
                        affectedSmartGloveComponents.Add(leftHand.GetComponent<SmartglovesComponent>());

                    var rightHand = actorClip.GetRightHandLayerEntity();

                    if (rightHand != null)
                        affectedSmartGloveComponents.Add(rightHand.GetComponent<SmartglovesComponent>());
                }
            }
            else
            {
                foreach (var newtonComponent in ActorHandler.GetCoilProConnectedActors())
                {
                    if (newtonComponent.TryGetPairedSmartgloveLeft(out var leftHand, false))
                        affectedSmartGloveComponents.Add(leftHand.device);

                    if (newtonComponent.TryGetPairedSmartgloveRight(out var rightHand, false))
                        affectedSmartGloveComponents.Add(rightHand.device);
                }
            }

            foreach (var uiCoilDevice in CoilProHandler.GetCoilUIDevices())
                EntityVisualizer.Instance.SetAffectedTransformsForCoilDevice(
                    CoilProHandler.GetCoilEntityWithGuid(uiCoilDevice.Guid),
                    affectedSmartGloveComponents);
        }

        /// <summary>
        /// Links or unlinks both sides so actor and character always agree. The recording state is
        /// then re-checked, because it depends on whether a retargeted character is visible.
        /// </summary>
        private void RetargetEntry(RetargetingArgs retargetArgs)
        {
            if (retargetArgs.IsRetargetingRequest)
            {
                retargetArgs.Actor.SetRetargetedTo(retargetArgs.Character);
                retargetArgs.Character.SetRetargetedTo(retargetArgs.Actor);
            }
            else
            {
                retargetArgs.Actor.SetRetargetedTo(null);
                retargetArgs.Character.SetRetargetedTo(null);
            }

            CheckAndSetIsReadyToRecord();
        }

        /// <summary>
        /// The first matching condition wins, in this order: duration limit, role, no paired
        /// inputs, nothing visible, disconnected inputs. For example, a user without create rights
        /// whose scene is over the limit gets MAX_CLIPS_DURATION_REACHED. The event is raised only
        /// when the state actually changes.
        /// </summary>
        private void CheckAndSetIsReadyToRecord()
        {
            var lastRecordingAllowedState = RecordingAllowedState;
            var pairedActors = LiveInputHandler.GetActorsWithPairedLiveInput();

            if (_hasExceededMaxSceneClipsDuration)
                RecordingAllowedState = RecordingAllowedStates.MAX_CLIPS_DURATION_REACHED;
            else if (!_loginAPI.user.canCreate)
                RecordingAllowedState = RecordingAllowedStates.ROLE_CANNOT_CREATE;
            else if (pairedActors.Count <= 0)
                RecordingAllowedState = RecordingAllowedStates.NO_PAIRED_LIVE_INPUTS;
            else if (!ActorHandler.IsAnyActorOrRetargetedCharacterVisible(pairedActors))
                RecordingAllowedState = RecordingAllowedStates.NO_VISIBLE_PAIRED_ENTITY;
            else if (LiveInputHandler.HasAnyActorPairedDisconnectedInputDevices())
                RecordingAllowedState = RecordingAllowedStates.PAIRED_DISCONNECTED_INPUTS;
            else
                RecordingAllowedState = RecordingAllowedStates.ALLOWED;

            if (lastRecordingAllowedState != RecordingAllowedState)
                onRecordingAllowedStateChanged?.Invoke(this, new RecordingAllowedStateChangedEventArgs(RecordingAllowedState, GetRecordingAllowedStateDescription()));
        }

        /// <summary>
        /// The duration-limit state reuses the longer explanatory text. An enum value without a
        /// case throws.
        /// </summary>
        public string GetRecordingAllowedStateDescription()
        {
            return RecordingAllowedState switch
            {
                RecordingAllowedStates.ALLOWED => "Recording allowed",
                RecordingAllowedStates.MAX_CLIPS_DURATION_REACHED => GetSceneClipsTotalDurationDescription(),
                RecordingAllowedStates.ROLE_CANNOT_CREATE =>
                    $"Cannot record clips with team role '<b>{_loginAPI?.user?.role}</b>'",
                RecordingAllowedStates.NO_PAIRED_LIVE_INPUTS => "No live input devices paired to an Actor",
                RecordingAllowedStates.NO_VISIBLE_PAIRED_ENTITY => "No visible Actors or Characters with paired live input devices",
                RecordingAllowedStates.PAIRED_DISCONNECTED_INPUTS => "Unpair all disconnected input devices from Actors",
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Adds the layer duration, in seconds, of every clip in every clip player. It iterates
        /// over a ToList copy of the scene's clip collection.
        /// </summary>
        private float GetTotalSceneClipsDuration()
        {
            var totalDuration = 0f;

            foreach (var player in _activeScene!.world.animation.sceneAnimationClips.ToList())
            {
                foreach (var clip in player.GetClips())
                {
                    totalDuration += (float)clip.GetLayersDuration().GetSeconds();
                }
            }

            return totalDuration;
        }

        /// <summary>
        /// With no scene, or when the limitation's isVisible flag is true, the limit is switched
        /// off: the flag becomes false and the event carries zero fill and empty texts.
        /// </summary>
        private void UpdateTotalSceneClipsDuration()
        {
            if (!_hasActiveScene || HideFeaturesManager.sceneClipDurationLimitation.isVisible.Value)
            {
                _hasExceededMaxSceneClipsDuration = false;
                onUpdateClipLengthLimit?.Invoke(this, new UpdateClipLengthLimitEventArgs(0, "", ""));
                return;
            }

            // Example: 900 s of clips against an 1800 s limit gives a used text of "15", a fill
            // amount of 0.5, and the limit not exceeded. The limit counts as reached once the
            // total is equal to or greater than the maximum.
            var totalClipDuration = GetTotalSceneClipsDuration();
            _hasExceededMaxSceneClipsDuration = totalClipDuration >= _maxSceneClipsDurationSeconds;

            var usedMinutesDescription = $"{Math.Round(totalClipDuration / 60f, 1)}";
            var maxMinutesDescription = UiUtilities.SingularPluralCountText(_maxSceneClipsDurationSeconds / 60f, "minute");
            var fillAmount = totalClipDuration / _maxSceneClipsDurationSeconds;
            var clipLengthLimitDescription = $"{usedMinutesDescription} of {maxMinutesDescription} used";

            CheckAndSetIsReadyToRecord();

            onUpdateClipLengthLimit?.Invoke(this, new UpdateClipLengthLimitEventArgs(fillAmount, clipLengthLimitDescription,
                GetSceneClipsTotalDurationDescription()));
        }

        public string GetSceneClipsTotalDurationDescription()
        {
            var maxMinutesDescription = UiUtilities.SingularPluralCountText(_maxSceneClipsDurationSeconds / 60f, "minute");

            return $"It is currently not possible to record more than {maxMinutesDescription} of clips in a scene.\n" +
                   "Create a new scene or delete clips to keep recording.\n" +
                   "We will eventually remove this limitation as we improve the underlying framework.";
        }

        /// <summary>
        /// Pairing links both sides. Unpairing removes that one device from the actor but clears
        /// the input's actor entirely. Either way the actor's coil status and the coil
        /// visualization are refreshed.
        /// </summary>
        private void PairEntries(LiveInputPairArgs liveInputPairArgs)
        {
            if (liveInputPairArgs.PairToDevice)
            {
                liveInputPairArgs.Actor.PairDevice(liveInputPairArgs.LiveInput);
                liveInputPairArgs.LiveInput.PairActor(liveInputPairArgs.Actor);
            }
            else
            {
                liveInputPairArgs.Actor.UnpairDevice(liveInputPairArgs.LiveInput);
                liveInputPairArgs.LiveInput.UnpairActor();
            }

            ResolveActorCoilPairedStatus(liveInputPairArgs.Actor);
            ResolveCoilVisualization();
        }

        /// <summary>
        /// The item's folder is set first, then the old folder drops it and the new one adopts it.
        /// A null folder means the outliner root, and the event carries both folders.
        /// </summary>
        private void ChangeOutlinerItemFolder(ISupportsFolder item, ISceneOutlinerFolder? newFolder)
        {
            var oldFolder = item.CurrentFolder;

            item.SetFolder(newFolder);

            oldFolder?.RemoveChildItem(item);
            newFolder?.AddChildItem(item);

            onItemFolderChanged?.Invoke(this, new ItemFolderChangedEventArgs(item, newFolder, oldFolder));
        }

        /// <summary>
        /// Ignored in blocked UI states and when nothing is selected. Selected item types without a
        /// case here are not deleted.
        /// </summary>
        private void DeleteSelectedEntry()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false))
                return;

            if (SelectedSceneItem == null)
                return;

            switch (SelectedSceneItem.ItemType)
            {
                case SceneElementType.Actor:
                case SceneElementType.Character:
                case SceneElementType.GenericEntity:
                    if (TryGetSelectedEntity(out var selectedEntity))
                        RequestRemoveEntity(selectedEntity);
                    break;
                case SceneElementType.CoilPro:
                    NotificationSystem.Log("It's currently not possible to remove Coil Pro from a scene.\n" +
                                           "Please create a new scene instead.", NotificationType.Warning);
                    break;
                case SceneElementType.Clip:
                    RequestRemoveClip(ClipHandler.GetIClipPlayerWithGuid(SelectedSceneItem.Guid));
                    break;
                case SceneElementType.Folder:
                    RequestRemoveFolder(ClipFolderHandler.GetStudioFolderWithGuid(SelectedSceneItem.Guid), true);
                    break;
            }
        }

        /// <summary>
        /// Refuses with a notification when the scene does not allow the deletion. Otherwise a
        /// confirmation dialog opens, and the actual deletion runs only in its confirm callback.
        /// Folders get their own error code; every other type uses the asset error code.
        /// </summary>
        private void RequestRemoveSceneElement(ISceneElement? sceneElement)
        {
            if (!StudioSceneHelper.CanBeDeleted(sceneElement!, _activeScene!))
            {
                NotificationSystem.Log($"Cannot delete <b>{sceneElement!.name} right now.");
                return;
            }

            var sceneElementType = StudioSceneHelper.GetSceneElementType(sceneElement!);

            var elementTypeDescription = sceneElementType.GetDescription();

            var deletedErrorCode = sceneElementType switch
            {
                SceneElementType.Actor => ErrorCode.DELETE_SCENE_ASSET_FAILED,
                SceneElementType.Character => ErrorCode.DELETE_SCENE_ASSET_FAILED,
                SceneElementType.Clip => ErrorCode.DELETE_SCENE_ASSET_FAILED,
                SceneElementType.Folder => ErrorCode.DELETE_CLIP_FOLDER_FAILED,
                _ => ErrorCode.DELETE_SCENE_ASSET_FAILED
            };

            _confirmationDialogPanel.SetValuesAndOpen(
                $"Delete {elementTypeDescription}",
                $"Are you sure you want to delete the {elementTypeDescription} <b>{sceneElement!.name}</b> from the scene?",
                async () => await _activeScene!.DeleteSceneElement(sceneElement),
                deletedErrorCode);
        }

        public void RequestRemoveEntity(Entity entity)
        {
            RequestRemoveSceneElement(entity);
        }

        public void RequestRemoveClip(IClipPlayer clip)
        {
            RequestRemoveSceneElement(clip as ISceneElement);
        }

        /// <summary>
        /// Removing a component is synchronous, so the callback awaits a completed task only to fit
        /// the dialog's asynchronous callback.
        /// </summary>
        public void RequestRemoveEntityComponent(EntityComponent entityComponent)
        {
            _confirmationDialogPanel.SetValuesAndOpen(
                $"Delete component?",
                $"Are you sure you want to delete the component <b>{entityComponent.Name}</b>?",
                async () =>
                {
                    _activeScene!.RemoveComponent(entityComponent);
                    await Task.CompletedTask;
                },
                ErrorCode.DELETE_ASSET_COMPONENT_FAILED);
        }

        /// <summary>
        /// An empty folder is removed without asking unless forceConfirmDeletion is set. Otherwise
        /// the prompt states either how many clips will be deleted with it or that its contents
        /// stay in the scene.
        /// </summary>
        public async void RequestRemoveFolder(StudioFolder folder, bool deleteContents, bool forceConfirmDeletion = false)
        {
            if (!folder.IsPopulated() && !forceConfirmDeletion)
            {
                await RemoveFolder(folder, deleteContents);
                return;
            }

            var confirmationMessage = $"Are you sure you want to delete the folder <b>{folder.name}</b> from the scene?";

            if (deleteContents)
                confirmationMessage += $"\n\nThis will also delete <b>{UiUtilities.SingularPluralCountText(folder.folderContents.Count, "clip")}</b> in this folder.";
            else
                confirmationMessage += $"\n\nFolder contents will remain in the scene.";

            _confirmationDialogPanel.SetValuesAndOpen(
                $"Delete folder?",
                confirmationMessage,
                async () =>
                {
                    await RemoveFolder(folder, deleteContents);
                },
                ErrorCode.DELETE_CLIP_FOLDER_FAILED);
        }

        /// <summary>
        /// Failures are shown in an error popup instead of being rethrown. The deletion is tracked
        /// only after it succeeds.
        /// </summary>
        public async Task RemoveFolder(StudioFolder folder, bool deleteContents)
        {
            try
            {
                await _activeScene!.DeleteFolder(folder, deleteContents);
                _mixPanelTrackingManager.TrackClipFolderDeleted(deleteContents);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DELETE_CLIP_FOLDER_FAILED, e);
            }
        }

        /// <summary>
        /// Clip and device root entities have no outliner row of their own and yield null. An
        /// entity type without a case throws.
        /// </summary>
        private ISceneOutlinerItem? ResolveCreateEntity(Entity entity)
        {
            return entity.GetEntityType() switch
            {
                EntityType.Actor => ActorHandler.CreateActorFromEntity(entity),
                EntityType.Character => CharacterHandler.CreateCharacterFromEntity(entity),
                EntityType.Clip => null,
                EntityType.Device => null,
                EntityType.GenericEntity => GenericEntityHandler.CreateGenericEntityFromEntity(entity),
                EntityType.Coil => CoilProHandler.CreateUICoilDeviceFromEntity(entity, _activeScene!),
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Runs the follow-up each item type needs, then re-checks the recording state and raises
        /// the event. A null item matches no case but still goes through both steps.
        /// </summary>
        private void OnSceneOutlinerItemAdded(ISceneOutlinerItem? item)
        {
            switch (item)
            {
                case UICharacter uiCharacter:
                    CharacterHandler
                        .SetCharacterVisibilityStateFromEntity(uiCharacter);
                    break;
                case UICoilDevice:
                    ResolveCoilPairedStatus();
                    break;
                case UIActor uiActor:
                    ClipHandler.AddTargetActorToClips(uiActor);
                    break;
                case UILiveInput uiLiveInput:
                    uiLiveInput.PairedActor?.RaiseOnValueUpdated();
                    ResolveInputCoilPairedStatus(uiLiveInput);
                    SceneStateChecker.CheckAnyDeviceEmfResidualState();
                    break;
                case UIClip:
                    UpdateTotalSceneClipsDuration();
                    break;
            }

            CheckAndSetIsReadyToRecord();
            onSceneOutlinerItemAdded?.Invoke(this, item);
        }

        /// <summary>
        /// The selection is cleared first if it is the item being removed. Actors are detached from
        /// clips and live inputs before their own row is removed. Removing a clip recalculates the
        /// duration limit. Unlisted item types throw.
        /// </summary>
        private void RemoveSceneOutlinerItem(ISceneOutlinerItem itemToRemove)
        {
            if (SelectedSceneItem == itemToRemove)
                ClearSceneItemSelection();

            switch (itemToRemove)
            {
                case UIActor uiActor:
                    ClipHandler.RemoveTargetActorFromClips(uiActor);
                    LiveInputHandler.RemovePairedActorFromLiveInputs(uiActor);
                    ActorHandler.RemoveActor(uiActor);
                    break;
                case UICharacter uiCharacter:
                    CharacterHandler.RemoveCharacter(uiCharacter);
                    break;
                case UICoilDevice uiCoilDevice:
                    CoilProHandler.RemoveCoilDevice(uiCoilDevice);
                    ResolveCoilPairedStatus();
                    break;
                case UIGenericEntity genericEntity:
                    GenericEntityHandler.RemoveGenericEntity(genericEntity);
                    break;
                case UIClip clip:
                    ClipHandler.RemoveUIClip(clip, ClipFolderHandler);
                    UpdateTotalSceneClipsDuration();
                    break;
                case UIClipFolder clipFolder:
                    ClipFolderHandler.RemoveUIClipFolder(clipFolder);
                    break;
                case UILiveInput liveInput:
                {
                    LiveInputHandler.RemoveUILiveInput(liveInput);
                    liveInput.PairedActor?.RaiseOnValueUpdated();
                    break;
                }
                default:
                    throw new NotImplementedException(itemToRemove.ItemType.ToString());
            }

            CheckAndSetIsReadyToRecord();
            onSceneOutlinerItemRemoved?.Invoke(this, itemToRemove);
        }

        private void SceneClipDurationLimitation_onValueChanged(object sender, bool e)
        {
            UpdateTotalSceneClipsDuration();
        }

        private void SceneLiveActions_onItemRemoved(object sender, BaseLiveAction liveAction)
        {
            // Framework removes CoilPro's live actions whenever a Pairing happens, and we don't need to manually remove it from the Scene Tree
            if (liveAction is CoilProLiveAction)
                return;

            // Other live actions lose their outliner row and any actor paired to them is
            // refreshed.
            RemoveSceneOutlinerItem(LiveInputHandler.GetUIInputFromGuid(liveAction.guid));
        }

        private void SceneLiveActions_onItemAdded(object sender, BaseLiveAction liveAction)
        {
            OnSceneOutlinerItemAdded(LiveInputHandler.CreateUILiveInputFromBaseLiveAction(liveAction));
        }

        /// <summary>
        /// Both recording events only forward to SetIsRecording. Stopping passes no entity set, so
        /// the selection stays as it is.
        /// </summary>
        private void World_onRecordingStarted(object sender, OnRecordingStartedEventArgs args)
        {
            SetIsRecording(true, args.EntitiesBeingRecorded);
        }

        private void World_onRecordingStopped(object sender, OnRecordingStoppedEventArgs args)
        {
            SetIsRecording(false, null);
        }

        /// <summary>
        /// Handles pairing and unpairing reported by the world. The row to update is found from the
        /// live action's guid.
        /// </summary>
        private void World_onPairStatusUpdated(object sender, PairStatusEventArg args)
        {
            var uiLiveInput = LiveInputHandler.GetUIInputFromGuid(args.liveAction.guid);
            var isPairing = args.isPaired == PairStatusEventArg.EventType.Pair;

            // an actor given back by undo gets its row on the next frame (RootEntities_onItemAdded): its pairing follows the row
            if (isPairing && args.liveClip.TryGetMainTargetEntity(out var pairedEntity)
                && !ActorHandler.GetActorsInScene().Contains(pairedEntity))
            {
                // Re-queued with the same arguments under a key built from the live action's guid.
                // The pairing is handled again on the main thread, once the actor's row should
                // exist.
                AsyncThread.RunUniqueActionOnMainThread($"Pair_{args.liveAction.guid}_mirror", () => World_onPairStatusUpdated(sender, args));
                return;
            }

            LiveInputPairArgs liveInputPairArgs;

            if (isPairing)
            {
                if (!args.liveClip.TryGetMainTargetEntity(out var targetEntity))
                    throw new InvalidOperationException("Cannot find main target entity for live clip " + args.liveClip.name);

                var actor = ActorHandler.GetUIActorWithGuid(targetEntity.guid);
                liveInputPairArgs = new LiveInputPairArgs(uiLiveInput, actor, isPairing);
            }
            else
            {
                // Unpairing takes the actor from the input's current PairedActor, because the live
                // clip is not consulted here.
                liveInputPairArgs = new LiveInputPairArgs(uiLiveInput, uiLiveInput.PairedActor!, isPairing);
            }

            // After the rows are linked, the recording state, the outlines and the listeners are
            // updated in that order.
            PairEntries(liveInputPairArgs);
            CheckAndSetIsReadyToRecord();
            
            UpdateSelectedItemRelationships();
            
            onActorPairingChanged?.Invoke(this, liveInputPairArgs);
        }

        /// <summary>
        /// The first valid clip of the player becomes the active motion, and the state refresh
        /// follows.
        /// </summary>
        private void World_onSetActiveClip(object sender, ActiveClipEventArg e)
        {
            ActiveClip = e.clips;
            ActiveMotion = ActiveClip.GetFirstValidClip();

            UpdateActiveClipState();
        }

        private void World_onClearActiveClip(object sender, ActiveClipEventArg e)
        {
            ClearActiveClip();
        }

        /// <summary>
        /// Deferred to the main thread under a key built from the entity's guid. The visualizer
        /// learns of the entity before its outliner row is created.
        /// </summary>
        private void RootEntities_onItemAdded(object sender, Entity entity)
        {
            AsyncThread.RunUniqueActionOnMainThread(
                $"Visualize_{entity.guid}_mirror",
                () =>
                {
                    EntityVisualizer.Instance.OnEntityCreated(entity);

                    var item = ResolveCreateEntity(entity);
                    OnSceneOutlinerItemAdded(item);
                });
        }

        /// <summary>
        /// The outliner row is removed before the visualizer forgets the entity, also on the main
        /// thread under a guid-based key.
        /// </summary>
        private void RootEntities_onItemRemoved(object sender, Entity entity)
        {
            AsyncThread.RunUniqueActionOnMainThread(
                $"Remove_{entity.guid}_mirror",
                () =>
                {
                    RemoveSceneOutlinerItem(GetSceneOutlinerItemFromEntity(entity));
                    EntityVisualizer.Instance.OnEntityRemoved(entity);
                });
        }

        private void ClipFolders_onItemAdded(object sender, StudioFolder folder)
        {
            // Folders created while the scene is open start in rename state; folders built at load
            // time do not.
            OnSceneOutlinerItemAdded(ClipFolderHandler.CreateUIClipFolderFromStudioFolder(folder, shouldStartFolderInRenameState: true));
        }

        private void ClipFolders_onItemRemoved(object sender, StudioFolder folder)
        {
            RemoveSceneOutlinerItem(ClipFolderHandler.GetUIClipFolderFromStudioFolder(folder));
        }

        /// <summary>
        /// Clip players added or removed in the scene create or remove their rows, which also
        /// recalculates the duration limit.
        /// </summary>
        private void SceneAnimationClips_onItemAdded(object sender, IClipPlayer e)
        {
            OnSceneOutlinerItemAdded(ClipHandler.CreateUIClipFromIClipPlayer(e, ActorHandler));
        }

        private void SceneAnimationClips_onItemRemoved(object sender, IClipPlayer e)
        {
            RemoveSceneOutlinerItem(ClipHandler.GetUIClipWithGuid(e.guid));
        }

        /// <summary>
        /// Clearing a retarget unlinks the previous character. Switching characters unlinks the old
        /// one before linking the new one. For example, actor A moving from X to Y runs
        /// RetargetEntry(A, X, false) and then RetargetEntry(A, Y, true).
        /// </summary>
        private void ActiveScene_onActorRetargetUpdated(
            NewtonComponent actor,
            AnimatableComponent? previousTarget,
            AnimatableComponent? newTarget)
        {
            var isRetargeting = newTarget != null;
            var uiActor = ActorHandler.GetUIActorWithGuid(actor.entity.guid);

            // Don't try to get a character if, for example, we clear a retargeting, after having deleted the character
            var oldUiCharacter = previousTarget != null
                ? CharacterHandler.GetUICharacterWithGuid(previousTarget.entity.root.guid)
                : null;

            var newUiCharacter = isRetargeting
                ? CharacterHandler.GetUICharacterWithGuid(newTarget!.entity.root.guid)
                : null;

            // Clear retarget
            if (!isRetargeting)
            {
                RetargetEntry(new RetargetingArgs(uiActor, oldUiCharacter!, isRetargeting));
            }
            else
            {
                if (oldUiCharacter != null)
                    RetargetEntry(new RetargetingArgs(uiActor, oldUiCharacter, false));

                RetargetEntry(new RetargetingArgs(uiActor, newUiCharacter, isRetargeting));
            }

            if (newUiCharacter != null)
                _mixPanelTrackingManager.TrackActorCharacterRetargeted(uiActor.Guid, newUiCharacter.Guid);

            // When the camera was following this actor or its previous character, it re-follows
            // whatever is selected now.
            if (TryGetCameraFollowedSceneItem(out var itemBeingCameraFollowed))
            {
                if (itemBeingCameraFollowed == uiActor || itemBeingCameraFollowed == oldUiCharacter)
                    RequestCameraFollowSelectedItem();
            }

            // Transform handles are rebuilt only when the selection is one of the rows affected by
            // this change.
            if (SelectedSceneItem == uiActor ||
                SelectedSceneItem == newUiCharacter ||
                SelectedSceneItem == oldUiCharacter)
                SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene!);
            
            EntityVisualizer.Instance.SetIsolationModeVisibility(_isInIsolationMode, ActiveClip);
            UpdateSelectedItemRelationships();
            
            onActorRetargetingChanged?.Invoke(this, new ActorRetargetingChangedEventArgs(uiActor, newUiCharacter));
        }

        private void ActiveScene_onSceneElementFolderChangeArgs(object sender, SceneElementFolderChangeArgs folderChangedArgs)
        {
            // Do not update position and parent, since it should not change when moving elements between folders
            // Framework will update the scene element when the folder changes regardless

            if (folderChangedArgs.operation == StudioSceneFolderOperation.Update)
                return;

            // Only clips are looked up here. A null destination moves the clip to the outliner
            // root.
            var listItem = ClipHandler.GetUIClipWithGuid(folderChangedArgs.element.guid);
            var folder = folderChangedArgs.destination != null
                ? ClipFolderHandler.GetUIClipFolderFromStudioFolder(folderChangedArgs.destination)
                : null;

            ChangeOutlinerItemFolder(listItem, folder);
        }

        private void World_OnLiveActorClipAddCoil(object sender, LiveActorClipAddCoilEventArg e)
        {
            // Coil status is refreshed on the main thread rather than directly in this handler.
            AsyncThread.RunOnMainThread(ResolveCoilPairedStatus);
        }

        /// <summary>
        /// A change in an input's live state can change whether recording is allowed, which coils
        /// are attached and what the device checker reports, so all of these are refreshed.
        /// </summary>
        private void LiveInputHandler_onLiveStateChanged(object sender, UILiveInput e)
        {
            CheckAndSetIsReadyToRecord();
            ResolveCoilPairedStatus();
            SceneDeviceChecker.OnLiveActionConnectionStateChanged(e, e.IsLive);
            UpdateSelectedItemRelationships();
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        private void LiveInputHandler_onCoilProConnectedStateChanged(object sender, UILiveInput e)
        {
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();
            
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        private void CoilProHandler_onLiveStateChanged(object sender, UICoilDevice e)
        {
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();
            SceneDeviceChecker.OnCoilProConnectionStateChanged(e);
            SceneStateChecker.CheckAnyDeviceEmfResidualState();
            UpdateSelectedItemRelationships();
            
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Subscribed only in isolation mode, so coil connected state is recomputed for the active
        /// clip on each time update.
        /// </summary>
        private void WorldAnimationController_onTimeUpdated(object? sender, TimeUpdateEventArgs e)
        {
            CoilProHandler.UpdateCoilsConnectedState(ActiveClip);
        }

        private void CharacterHandler_onVisibilityChanged(object sender, IHasVisibilityState e)
        {
            CheckAndSetIsReadyToRecord();
        }

        private void ActorHandler_onVisibilityChanged(object sender, IHasVisibilityState e)
        {
            CheckAndSetIsReadyToRecord();
        }
        
        /// <summary>
        /// The motion's target is taken from the clip's main target entity, or null when it has
        /// none. The visibility refresh, the notification and the event happen only when this
        /// differs from the row's current target.
        /// </summary>
        private void ClipHandler_onClipMotionChanged(object sender, ClipMotionChangedArgs args)
        {
            UIActor? targetActor =
                args.AnimationClip.TryGetMainTargetEntity(out var targetEntity)
                    ? ActorHandler.GetUIActorWithGuid(targetEntity.guid)
                    : null;

            if (args.ClipMotion.TargetActor != targetActor)
            {
                // Change visibility on the new target actor (if available)
                EntityVisualizer.Instance.SetIsolationModeVisibility(_isInIsolationMode, ActiveClip);

                args.ClipMotion.SetTargetActor(targetActor);

                if (targetActor != null)
                    NotificationSystem.Log("Target actor of " + args.ClipMotion.Name + " changed to " + targetActor.Name);
                else
                    NotificationSystem.Log("No target actor set on " + args.ClipMotion.Name);

                onClipMotionTargetActorChanged?.Invoke(this, new ClipMotionTargetActorChangedEventArgs(args.ClipMotion, targetActor));
            }
        }

        private void ClipHandler_onClipSelectedForExportChanged(object sender, UIClip clip)
        {
            if (clip.IsSelectedForExport)
                ClipsToExport.Add(clip);
            else
                ClipsToExport.Remove(clip);
        }

        /// <summary>
        /// The row reads back the component's UseCustomHeight after the scene change, so it shows
        /// the stored value and not simply the requested one.
        /// </summary>
        public void CoilUseCustomHeightRequest(UICoilDevice uiCoilDevice, bool useCustomHeight)
        {
            var coilProComponent = CoilProHandler
                .GetCoilEntityWithGuid(uiCoilDevice.Guid)
                .GetComponent<CoilProComponent>();

            _activeScene!.SetCoilUsesCustomHeight(coilProComponent, useCustomHeight);
            uiCoilDevice.SetUsesCustomHeight(coilProComponent.UseCustomHeight);

            _mixPanelTrackingManager.TrackCoilProUseCustomHeightToggled(useCustomHeight);
        }

        public void CoilToggleUseCustomHeightRequest(UICoilDevice uiCoilDevice)
        {
            CoilUseCustomHeightRequest(uiCoilDevice, !uiCoilDevice.UsesCustomHeight);
        }

        public IFloatChangeHandle? RequestCoilHeightHandle(UICoilDevice selectedCoil)
        {
            return CoilProHandler.GetCoilHeightHandle(selectedCoil, _activeScene!);
        }

        /// <summary>
        /// The previous state comes from the row's IsVisible flag. The row itself is not updated
        /// here, only the scene's coil component.
        /// </summary>
        public void CoilVisibilityChangeRequest(UICoilDevice uiCoilDevice, bool visible)
        {
            var oldVisibilityState = uiCoilDevice.IsVisible ?
                EntityVisibilityState.Visible :
                EntityVisibilityState.Hidden;

            var visibilityState = visible ?
                EntityVisibilityState.Visible :
                EntityVisibilityState.Hidden;

            var coilProComponent = CoilProHandler
                .GetCoilEntityWithGuid(uiCoilDevice.Guid)
                .GetComponent<CoilProComponent>();

            _activeScene!.ChangeCoilProVisibility(coilProComponent, visibilityState);

            _mixPanelTrackingManager.TrackAssetVisibilityChanged(
                coilProComponent.entity.GetEntityType(),
                oldVisibilityState,
                visibilityState);
        }

        public void CoilVisibilityToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilVisibilityChangeRequest(uiCoilDevice, !uiCoilDevice.IsVisible);
        }

        public void CoilCaptureSpaceVisibilityChangeRequest(UICoilDevice uiCoilDevice, bool visible)
        {
            var coilProComponent = CoilProHandler
                .GetCoilEntityWithGuid(uiCoilDevice.Guid)
                .GetComponent<CoilProComponent>();

            _activeScene!.ChangeCoilCaptureSpaceVisibility(coilProComponent, visible);

            _mixPanelTrackingManager.TrackCoilProCaptureSpaceVisibilityToggled(visible);
        }

        public void CoilCaptureSpaceVisibilityToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilCaptureSpaceVisibilityChangeRequest(uiCoilDevice, !uiCoilDevice.IsCaptureSpaceVisible);
        }

        /// <summary>
        /// Unlike the custom-height request, the row is set directly from the argument after the
        /// scene call.
        /// </summary>
        public void CoilInvertRequest(UICoilDevice uiCoilDevice, bool inverted)
        {
            var coilProEntity = CoilProHandler.GetCoilEntityWithGuid(uiCoilDevice.Guid);

            _activeScene!.FlipCoilPro(coilProEntity.GetComponent<CoilProComponent>(), inverted);
            uiCoilDevice.SetIsInverted(inverted);

            _mixPanelTrackingManager.TrackCoilProCeilingMountedToggled(inverted);
        }

        public void CoilInvertToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilInvertRequest(uiCoilDevice, !uiCoilDevice.IsInverted);
        }

        public void CoilSetPositionToWorldOrigin(UICoilDevice uiCoilDevice)
        {
            CoilProComponent coilComponent = CoilProHandler.GetCoilEntityWithGuid(uiCoilDevice.Guid).GetComponent<CoilProComponent>();

            _activeScene!.ResetCoilProToOrigin(coilComponent);
        }

        public void CoilRemoveFromScene(UICoilDevice uiCoilDevice)
        {
            if (uiCoilDevice.IsLive)
                throw new InvalidOperationException("Cannot remove a connected Coil Pro from a scene");

            throw new NotImplementedException("Cannot yet remove a Coil Pro from a scene");
        }

        private void VisualizeCoilDevicesBoundingBox(UICoilDevice coil)
        {
            var actorComponents = new List<Entity>();

            foreach (var input in coil.AffectedInputDevices)
            {
                if (input.HasPairedActor && input.IsLive)
                    actorComponents.Add(ActorHandler.GetEntityFromGuid(input.PairedActor.Guid));
            }

            EntityVisualizer.Instance.ShowBoundingBoxForEntities(
                CoilProHandler.GetCoilEntityWithGuid(coil.Guid),
                actorComponents);
        }

        /// <summary>
        /// The old state is captured before the change, so the analytics event records both the old
        /// and the new value.
        /// </summary>
        public void ChangeMeshVisibilityState(AnimatableComponent animatableComponent, MeshVisibilityState newState)
        {
            var oldState = animatableComponent.HumanoidMeshVisibilityState;
            _activeScene!.ChangeHumanoidMeshVisibilityState(animatableComponent, newState);

            _mixPanelTrackingManager.TrackMeshVisibilityChanged(
                animatableComponent.entity.GetEntityType(),
                oldState,
                newState);
        }

        public void SetEntityVisibilityState(AnimatableComponent animatableComponent, EntityVisibilityState newState)
        {
            var oldState = animatableComponent.entityVisibilityState;
            _activeScene!.ChangeEntityVisibilityState(animatableComponent, newState);

            _mixPanelTrackingManager.TrackAssetVisibilityChanged(
                animatableComponent.entity.GetEntityType(),
                oldState,
                newState);
        }

        private void CycleSelectedItemVisibilityState()
        {
            CycleVisibilityState(SelectedSceneItem);
        }

        /// <summary>
        /// Ignored in blocked UI states and for rows without an entity. A missing
        /// AnimatableComponent is logged rather than thrown, so the shortcut never propagates an
        /// error.
        /// </summary>
        public void CycleVisibilityState(ISceneOutlinerItem item)
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false))
                return;

            if (!TryGetEntityFromSceneItem(item, out var entity))
                return;

            try
            {
                if (!entity.TryGetComponent(out AnimatableComponent animatableComponent))
                    throw new MissingComponentException($"{typeof(AnimatableComponent)}");

                SetEntityVisibilityState(animatableComponent, animatableComponent.entityVisibilityState.GetNextState());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not change visibility state of {Entity}", entity.name);
            }
        }

        /// <summary>
        /// The pairing manager does the work against the active scene.
        /// </summary>
        public async Task PairLiveInputWithActor(NewtonComponent newtonComponent, BaseLiveInputComponent baseLiveInputComponent, bool bypassAddonCheck = false)
        {
            await _inputPairingManager.PairLiveInputWithActor(_activeScene!, newtonComponent, baseLiveInputComponent, bypassAddonCheck);
        }

        public void UnpairInputDeviceFromActorOfType(InputDeviceTypes deviceType, NewtonComponent newtonComponent)
        {
            _inputPairingManager.UnpairInputDeviceFromActor(deviceType, _activeScene!, newtonComponent);
        }

        public void UnpairAllInputDevicesFromActor(NewtonComponent newtonComponent)
        {
            _inputPairingManager.UnpairAllInputDevicesFromActor(_activeScene!, newtonComponent);
        }

        /// <summary>
        /// Device entities fall to the default case and throw, as do NotDefined and Clip entities.
        /// </summary>
        public ISceneOutlinerItem? GetSceneOutlinerItemFromEntity(Entity entity)
        {
            return entity.GetEntityType() switch
            {
                EntityType.NotDefined => throw new NotImplementedException(),
                EntityType.Actor => ActorHandler.GetUIActorWithGuid(entity.guid),
                EntityType.Character => CharacterHandler.GetUICharacterWithGuid(entity.guid),
                EntityType.Clip => throw new NotImplementedException(),
                EntityType.GenericEntity => GenericEntityHandler.GetUIGenericEntryFromGuid(entity.guid),
                EntityType.Coil => CoilProHandler.GetUICoilDeviceWithGuid(entity.guid),
                _ => throw new NotImplementedException()
            };
        }

        public bool TryGetSelectedEntity(out Entity? selectedEntity)
        {
            return TryGetEntityFromSceneItem(SelectedSceneItem, out selectedEntity);
        }

        /// <summary>
        /// Folders, clips and live inputs have no entity and return null.
        /// </summary>
        private Entity? GetEntityFromSceneItem(ISceneOutlinerItem? sceneOutlinerItem)
        {
            return sceneOutlinerItem switch
            {
                UIActor uiActor => ActorHandler.GetEntityFromGuid(uiActor.Guid),
                UICharacter uiCharacter => CharacterHandler.GetEntityFromGuid(uiCharacter.Guid),
                UICoilDevice uiCoilDevice => CoilProHandler.GetCoilEntityWithGuid(uiCoilDevice.Guid),
                UIGenericEntity uiGenericEntity => GenericEntityHandler.GetEntityFromGuid(uiGenericEntity.Guid),
                _ => null
            };
        }

        public bool TryGetEntityFromSceneItem(ISceneOutlinerItem? sceneOutlinerItem, out Entity? entity)
        {
            entity = GetEntityFromSceneItem(sceneOutlinerItem);
            return entity != null;
        }

        /// <summary>
        /// Gets the selected actor, or the actor of the selected clip
        /// </summary>
        public bool TryGetSelectedActor(
            out UIActor? uiActor,
            out Entity? actorEntity,
            out NewtonComponent? newtonComponent,
            out IActorClip? actorClip)
        {
            // With nothing selected, the actor comes from the active motion's main target.
            // Otherwise the selection decides: an actor, the actor a character is retargeted from,
            // or the target actor of the active clip. Any other clip gives nothing. Success
            // requires all four outputs to be non-null.
            uiActor = null;
            actorEntity = null;
            actorClip = null;

            if (SelectedSceneItem == null)
            {
                if (ActiveMotion is IActorClip selectedClip &&
                    selectedClip.TryGetMainTargetEntity(ref actorEntity)
                   )
                {
                    actorClip = selectedClip;
                    uiActor = ActorHandler .GetUIActorWithGuid(actorEntity.guid);
                }
            }
            else
            {
                switch (SelectedSceneItem)
                {
                    case UIActor selectedActor:
                        uiActor = selectedActor;
                        break;
                    case UICharacter selectedCharacter:
                        if (selectedCharacter.RetargetedTo is UIActor actorRetargeted)
                            uiActor = actorRetargeted;
                        break;
                    case UIClip selectedClip when selectedClip == ActiveUIClip:
                        uiActor = ActiveUIClipMotion!.TargetActor;
                        break;
                }

                if (uiActor != null)
                {
                    actorEntity = ActorHandler.GetEntityFromGuid(uiActor.Guid);
                    WorldHelper.TryGetActorClip(actorEntity, out actorClip);
                }
            }

            newtonComponent = actorEntity?.GetComponent<NewtonComponent>();

            return uiActor != null &&
                   actorEntity != null &&
                   newtonComponent != null &&
                   actorClip != null;
        }

        public bool TryGetSelectedRetargetedActor(
            out UIActor? retargetedActor,
            out RetargetedSkinSourceComponent? retargetedSkinSourceComponent)
        {
            retargetedActor = null;
            retargetedSkinSourceComponent = null;

            // Succeeds only when a selected actor resolves and is retargeted to a character; the
            // skin source component comes from that check.
            if (
                TryGetSelectedActor(out var uiActor, out var actorEntity, out _, out _) &&
                RetargetingHelper.IsRetargetedToCharacter(actorEntity, out _, out retargetedSkinSourceComponent))
                retargetedActor = uiActor;

            return retargetedActor != null && retargetedSkinSourceComponent != null;
        }

        public bool TryGetSelectedLiveInput(
            out UILiveInput? liveInput,
            out BaseLiveAction? liveAction)
        {
            liveInput = null;
            liveAction = null;

            // Only a selected live input row qualifies. Its live action is then looked up by guid.
            if (SelectedSceneItem is not UILiveInput selectedLiveInput)
                return false;

            liveInput = selectedLiveInput;
            liveAction = liveInput != null ? LiveInputHandler.GetBaseLiveActionFromGuid(liveInput.Guid) : null;

            return liveInput != null && liveAction != null;
        }

        /// <summary>
        /// Returns the Coil Pro of SelectedSceneItem, or the Coil Pro currently attached to the actor of SelectedSceneItem
        /// </summary>
        public bool TryGetSelectedCoilPro(out UICoilDevice? coil, out CoilProComponent? coilProComponent)
        {
            // A selected coil row takes priority. Otherwise the coil attached to the selected
            // actor is used, found through TryGetSelectedActor.
            if (SelectedSceneItem is UICoilDevice selectedCoil)
            {
                coil = selectedCoil;
            }
            else
            {
                if (TryGetSelectedActor(out var actor, out _, out _, out _) && actor!.IsCoilProAttached)
                    coil = actor!.AttachedCoil;
                else
                    coil = null;
            }

            coilProComponent = coil != null ? CoilProHandler.GetCoilEntityWithGuid(coil.Guid).GetComponent<CoilProComponent>() : null;

            return coil != null && coilProComponent != null;
        }

        public bool TryGetCameraFollowedSceneItem(out IHasCameraFollow? itemBeingCameraFollowed)
        {
            // Reads the IsFollowedByCamera flags on the rows rather than CurrentCameraFollowItem.
            // Actors are checked before characters, and the first flagged row wins.
            itemBeingCameraFollowed = null;

            var cameraFollowedActor =
                ActorHandler.GetUIActorsInScene().FirstOrDefault(x => x.IsFollowedByCamera);

            if (cameraFollowedActor != null)
            {
                itemBeingCameraFollowed = cameraFollowedActor;
            }
            else
            {
                var cameraFollowedCharacter = CharacterHandler.GetUICharactersInScene()
                    .FirstOrDefault(x => x.IsFollowedByCamera);

                if (cameraFollowedCharacter != null)
                    itemBeingCameraFollowed = cameraFollowedCharacter;
            }

            return itemBeingCameraFollowed != null;
        }

        public void SetFaceCaptureConfiguration(IActorClip clip, FaceCorrectionConfiguration configuration)
        {
            _activeScene!.ChangeFaceCaptureConfiguration(clip, configuration);
        }

        public void SetClipMotionActorTarget(UIClipMotion motion, UIActor? newTargetActor)
        {
            // Every failure, including a null target actor, is logged and rethrown as an
            // ErrorCodeException with the clip-target error code.
            try
            {
                var clip = ClipHandler.GetAnimationClipWithGuid(motion.Guid);

                var actorComponent = ActorHandler.GetEntityFromGuid(newTargetActor!.Guid)
                    .GetComponent<AnimatableComponent>();

                _activeScene!.SetClipMainTarget(clip, actorComponent);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new target actor for clip");
                throw new ErrorCodeException(ErrorCode.SET_CLIP_ACTOR_TARGET_FAILED, e);
            }
        }

        public void ChangeTransform(UIEntityTransform handle, Vector3 newValue, bool commitValue = false)
        {
            // The value is pushed only when it differs, and any change stops camera follow. A
            // commit saves and tracks even when the value did not change, so a drag can update
            // without committing and then commit once on release.
            if (handle.GetValue() != newValue)
            {
                handle.UpdateValue(newValue);
                RequestStopCameraFollow();
            }

            if (commitValue)
            {
                handle.SaveValue();
                _mixPanelTrackingManager.TrackEntityTransformChanged(handle.Entity.GetEntityType(), handle.Type);
            }
        }
    }
}
