/*
 * Presents a locomotion timeline. It listens to scene load and unload, to active clip and motion
 * changes, and to the world animator's time updates, and turns them into view updates. In the
 * other direction it turns view requests into scene commands and playback calls. When a motion
 * becomes active it rebuilds _layersMap from the motion's layers, keeping only suit, glove and
 * face-capture layers, and creates two-slot caches per layer for foot curves and segment managers.
 * Foot-lock segment edits go through a BooleanCurveSegmentManager, are written back with
 * EditBoolCurve, request post-processing near the edited time, and then push regenerated segments
 * to the view. A layer's segment managers exist only after GenerateLocomotionSegments has run for
 * it, so segment edits depend on that call coming first.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Animation;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Components.Locomotion;
using Entities.Helper;
using Entities.Persistence.Notifications;
using EntityTypes;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Managers;
using System;
using System.Collections.Generic;
using BaseLayer = Entities.Animation.Layers.BaseLayer;
using BaseTimeActionLayer = Entities.Animation.Layers.BaseTimeActionLayer;
using FloatCurve = Entities.Animation.AnimXCurves.FloatCurve;
using GenericMixpanelEvents = Studio2.Scripts.Managers.GenericMixpanelEvents;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
	/// <summary>
	/// LACS timeline model containing and handling the required data
	/// </summary>
	public class LacsTimelinePresenter : ITimelinePresenter, IPresenter<ITimelinePresenter, ITimelineView>
	{
		#region Variables

		/// <summary>
		/// Private field to set the active scene
		/// </summary>
		private IStudioScene _activeScene;

		/// <summary>
		/// Private field to set the active clip player from SP
		/// </summary>
		private IClipPlayer _activeClipPlayer;

		/// <summary>
		/// UI-side clip whose ClipMotions list is handed to the view; set before SetActiveMotion
		/// runs, because SyncActiveClipPlayerToUI reads it.
		/// </summary>
		private UIClip _activeUIClip;

		/// <summary>
		/// Private field to set the accessed motion from clip player
		/// </summary>
		private AnimationClip _activeMotion;

		/// <summary>
		/// To have easy access for foot IK and other constraints generated curves we cache it here directly by the layer instance
		/// </summary>
		private readonly Dictionary<BaseLayer, FloatCurve[]> _footCurves;

		/// <summary>
		/// To manage the segments of the curves caching the instances here so we don't recreate the segments every time something change in the UI
		/// </summary>
		private readonly Dictionary<BaseLayer, BooleanCurveSegmentManager[]> _segmentManagers;

		/// <summary>
		/// Maps each UILayer given to the view back to its domain layer; every view request that
		/// names a UILayer is resolved through this map. It holds only layers that pass ShowLayer
		/// and is rebuilt in GetUILayers whenever the active motion changes.
		/// </summary>
		private readonly Dictionary<UILayer, BaseLayer> _layersMap = new Dictionary<UILayer, BaseLayer>();

		private readonly ILogger _logger;

		[StudioInject(StudioInjectionKey.IStudioSceneManager)]
		private readonly ISceneManager _sceneManager;

		[StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
		private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

		/// <summary>
		/// Public injected holder of the current world animator controller; playback, frame
		/// stepping and current-time reads all go through its Value.
		/// </summary>
		[StudioInject(StudioInjectionKey.WorldAnimatorController)]
		public EventVariable<WorldAnimatorController> worldAnimationControllerEventVariable;

		#endregion

		#region Properties

		/// <summary>
		/// From MVP Passive View pattern this is the instance for the actual child
		/// </summary>
		public ITimelineView View { get; }

		#endregion

		/// <summary>
		/// The constructor now just deals with entity changes and scene events.
		/// It assigns from the static events which are used for the whole Studio.
		/// Here we also need to deal with scene changes and then assigning or removing from the dynamic events
		/// accordingly to avoid leaks.
		/// </summary>
		/// <param name="view">The View/UI we bind to this model/presenter</param>
		public LacsTimelinePresenter(ITimelineView view)
		{
			// Must run first: it fills the injected fields, and _sceneManager and
			// worldAnimationControllerEventVariable are used a few lines below.
			DependencySolver.Solve(this);

			_logger = Logger.GetLogger<LacsTimelinePresenter>();

			View = view;

			// Scene and animator events are subscribed here; the scene-specific events are wired
			// later, in SceneManager_onSceneLoaded.
			worldAnimationControllerEventVariable.onValueChanged += WorldAnimator_onValueChanged;
			_sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
			_sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

			_footCurves = new Dictionary<BaseLayer, FloatCurve[]>();
			_segmentManagers = new Dictionary<BaseLayer, BooleanCurveSegmentManager[]>();
		}

		/// <summary>
		/// Finds the clip with this guid among the active clip player's clips and asks the scene
		/// presenter to make it active; needs _activeClipPlayer to be set.
		/// </summary>
		public void SelectedClipChangeRequest(Guid clipGuid)
		{
			var clip = _activeClipPlayer.GetClips().Find(x => x.guid == clipGuid);
			ScenePresenter.instance.SetActiveMotion(clip);
		}

		public void VisibleRangeChangeRequest(VisibleRangeChangeRequestEventArgs eventArgs)
		{
			// The play range is set first and the playhead then moves to the updated time that the
			// view computed for that range.
			_activeScene.PlayRangeChangeCommand(_activeClipPlayer, eventArgs.VisibleRange);
			worldAnimationControllerEventVariable.Value.GoTo(eventArgs.UpdatedCurrentTime);
		}

		/// <summary>
		/// Reverts the layer's foot-lock keys, records a tracking event, posts a notification,
		/// restarts post-processing on all layers, and finally asks the view to reload locomotion
		/// data so that it shows the reverted keys.
		/// </summary>
		public void ResetLocomotionRequest(UILayer layer)
		{
			if (layer == null)
				throw new ArgumentNullException(nameof(layer));

			_activeScene.RevertLocomotionFootLocks(_layersMap[layer]);
			_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.LOCOMOTION_RESET);
			NotificationSystem.Log("Locomotion foot lock keys reverted to original values");
			_activeScene.postProcessController.RestartAllLayers();
			View.RefreshLocomotionData();
		}

		public void PauseRequest()
		{
			worldAnimationControllerEventVariable.Value.Pause();
		}

		public void TimeSelectRequest(TimeLong e)
		{
			SetAnimationTime(e);
		}

		public void GoToNextFrameRequest()
		{
			// Playback is paused before each single-frame step, so the step is not overridden by
			// running playback.
			worldAnimationControllerEventVariable.Value.Pause();
			worldAnimationControllerEventVariable.Value.GoToNextFrame();
		}

		public void GoToPreviousFrameRequest()
		{
			worldAnimationControllerEventVariable.Value.Pause();
			worldAnimationControllerEventVariable.Value.GoToPreviousFrame();
		}

		private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
		{
			_activeScene = studioScene;
			// Entity removal in this scene's world only triggers a UI refresh; the handler is
			// detached again on unload.
			_activeScene.world.onEntityRemoved += SceneWorld_onEntityRemoved;

			// Paired with the removals in SceneManager_onSceneUnloaded, so these handlers stay
			// attached only while a scene is loaded.
			ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
			ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;

			View.UpdateActiveScene(_activeScene, _mixPanelTrackingManager);
		}

		private void SceneManager_onSceneUnloaded(object sender, string e)
		{
			if (!ReferenceEquals(_activeScene, null))
			{
				_activeScene.world.onEntityRemoved -= SceneWorld_onEntityRemoved;
				_activeScene = null;
			}

			// These removals also run when no scene was active; removing a handler that is not
			// attached does nothing in C#.
			ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
			ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;

			// _activeScene is null at this point, so the view is told that no scene is active.
			View.UpdateActiveScene(_activeScene, _mixPanelTrackingManager);
		}

		private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
		{
			// A null clip player means nothing is selected: all clip state is cleared and the
			// view's layers are emptied.
			if (args.ActiveClipPlayer == null)
			{
				ClearActiveClip();
				return;
			}

			_activeClipPlayer = args.ActiveClipPlayer;
			// Must be assigned before SetActiveMotion, which reads _activeUIClip when pushing data
			// to the view.
			_activeUIClip = args.ActiveUIClip;
			SetActiveMotion(args.ActiveMotion, args.ActiveUIClipMotion);

			// Runs even if SetActiveMotion returned early because the motion was unchanged, so the
			// time and visuals still refresh.
			View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime);

			View.UpdateVisuals();
		}

		private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
		{
			SetActiveMotion(args.ActiveMotion, args.ActiveUIClipMotion);
		}

		private void SceneWorld_onEntityRemoved(object sender, Entity e)
		{
			View.RaiseUIUpdate();
		}

		private void WorldAnimator_onValueChanged(object sender, WorldAnimatorController e)
		{
			if (e != null)
			{
				// Removing before adding keeps a single subscription when the same controller is
				// set again.
				e.onTimeUpdated -= WorldAnimatorController_onTimeUpdated;
				e.onTimeUpdated += WorldAnimatorController_onTimeUpdated;
			}
		}

		private void WorldAnimatorController_onTimeUpdated(object sender, TimeUpdateEventArgs e)
		{
			// The view update is queued on the main thread whatever thread raises onTimeUpdated,
			// and the time is read from the holder when the queued action runs.
			AsyncThread.RunOnMainThread(() => View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime));
		}

		private void ClipLocomotionFilter_onValueChanged(object sender, LocomotionFilterArgs e)
		{
			View.UpdateLocomotionState(e);
		}

		private void SetActiveMotion(AnimationClip newActiveMotion, UIClipMotion newActiveUIClipMotion)
		{
			// Ignores a null motion or the one already active. For example, re-selecting the
			// current clip leaves subscriptions and the view untouched.
			if (ReferenceEquals(newActiveMotion, _activeMotion) || ReferenceEquals(newActiveMotion, null))
			{
				return;
			}

			// Precondition: _activeClipPlayer is set and owns the motion; otherwise this throws
			// before any state has changed.
			if (!_activeClipPlayer.GetClips().Contains(newActiveMotion))
			{
				throw new InvalidOperationException("Active Clip Player doesn't contain the new selected motion");
			}

			View.ClearFootGizmos();

			// Moves the change subscription from the old motion to the new one, so only the active
			// motion can trigger locomotion state updates.
			if (_activeMotion != null)
			{
				_activeMotion.onChangeRequested -= ActiveClip_onChangeRequested;
			}
			_activeMotion = newActiveMotion;
			_activeMotion.onChangeRequested += ActiveClip_onChangeRequested;
			// Locomotion state is computed before the UI sync, which rebuilds the layer map and
			// hands the new data to the view.
			UpdateActiveClipLocomotionState();

			SyncActiveClipPlayerToUI(_activeUIClip, newActiveUIClipMotion);

			View.UpdateVisuals();
		}

		private void ActiveClip_onChangeRequested(object sender, EventArgs e)
		{
			UpdateActiveClipLocomotionState();
		}

		private void ClearActiveClip()
		{
			View.ClearFootGizmos();

			_activeClipPlayer = null;
			_activeUIClip = null;
			_activeMotion = null;

			SyncActiveClipPlayerToUI(null, null);
		}

		private void SyncActiveClipPlayerToUI(UIClip uiClip, UIClipMotion newActiveUIClipMotion)
		{
			// Layers are always cleared; new data is set only when a UI clip exists. A null
			// uiClip, as from ClearActiveClip, leaves the view empty.
			View.ClearLayers();

			if (uiClip != null)
				View.SetData(
					GetSelectedClipName(_activeClipPlayer),
					newActiveUIClipMotion,
					GetUILayers(),
					_activeClipPlayer.GetPlayRange(),
					new List<UIClipMotion>(uiClip.ClipMotions),
					_activeClipPlayer.clipType == ClipType.Blend
				);
		}

		/// <summary>
		/// Detaches handlers from the previous layers before clearing the map, so layers of an old
		/// motion no longer fire Layer_onChangeRequested.
		/// </summary>
		private EventList<UILayer> GetUILayers()
		{
			foreach (var layer in _layersMap.Values)
				layer.onChangeRequested -= Layer_onChangeRequested;

			_layersMap.Clear();

			// Caches are created for every layer of the motion, including layers that ShowLayer
			// hides; the map below gets only the shown ones.
			CreateLayerDictionaries(_activeMotion.GetLayers());

			foreach (var layer in _activeMotion.GetLayers())
			{
				if (ShowLayer(layer))
				{
					_layersMap.Add(GenerateUILayer(layer), layer);
					layer.onChangeRequested += Layer_onChangeRequested;
				}
			}

			// The keys are newly generated UILayer objects; the view must hand these same
			// instances back, because requests look them up by key.
			return new EventList<UILayer>(_layersMap.Keys);
		}

		private void Layer_onChangeRequested(object sender, EventArgs e)
		{
			// A change to any mapped layer recomputes ranges for all mapped layers, not just the
			// sender.
			CalculateUpdatedLayerRanges();

			View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime);
			View.UpdateVisuals();
		}

		private UILayer GenerateUILayer(BaseLayer layer)
		{
			// Every shown layer must contain a live input component, since the UI labels come from
			// it; without one this throws and the UI layer list is not built.
			if (!layer.TryGetFirstLayerLiveInputComponent(out BaseLiveInputComponent liveInputComponent)) {
				throw new InvalidOperationException(
					$"Could not find any {typeof(BaseLiveInputComponent)} in layer {layer.GetFriendlyName()}");
			}
			var uiLayer = new UILayer(
				liveInputComponent.GetInputDeviceTypeDisplayName(),
				liveInputComponent.GetDisplayName(),
				layer.guid,
				GetLayerColor(layer),
				layer.range,
				layer.IsLocomotionAvailable(),
				layer.IsLocomotionConstraintAvailable(out LocomotionConstraint _),
				layer.IsLocomotionActive()
			);

			// Fills in trimmed and untrimmed ranges right away, so the new UILayer matches its
			// layer before the view gets it.
			UpdateLayerRanges(layer, uiLayer);

			return uiLayer;
		}

		private void CreateLayerDictionaries(EventList<BaseLayer> layers)
		{
			_segmentManagers.Clear();
			_footCurves.Clear();

			foreach (var layer in layers)
			{
				// Two slots per layer, indexed by the Foot value cast to int; the slots stay null
				// until GenerateLocomotionSegments fills them.
				_segmentManagers.Add(layer, new BooleanCurveSegmentManager[2]);
				_footCurves.Add(layer, new FloatCurve[2]);
			}
		}

		private string GetSelectedClipName(IClipPlayer clipPlayer)
		{
			// Null gives the placeholder text and blend clips show just the name. Otherwise the
			// first valid clip's main target decides: if it is invalid, a player named "Walk"
			// shows as "Walk (missing actor)".
			return clipPlayer == null ? 
				"No clip selected" 
				: clipPlayer.clipType == ClipType.Blend ? 
					$"{clipPlayer.name}" 
					: clipPlayer.GetFirstValidClip().mainTarget.IsValid ? $"{clipPlayer.name}" 
				: $"{clipPlayer.name} (missing actor)";
		}

		private bool ShowLayer(BaseLayer layer)
		{
			// A layer is shown if its role has any of the four flags.
			var clipLayerType = ActorClip.GetLayerRole(layer);

			return clipLayerType.HasFlag(LayerRole.Suit) ||
			       clipLayerType.HasFlag(LayerRole.GloveL) ||
			       clipLayerType.HasFlag(LayerRole.GloveR) ||
			       clipLayerType.HasFlag(LayerRole.FaceCapture);
		}

		private StudioColorTags GetLayerColor(BaseLayer layer)
		{
			var clipLayerType = ActorClip.GetLayerRole(layer);

			// Checked in a fixed order, so a role with both Suit and a glove flag gets the suit
			// color.
			if (clipLayerType.HasFlag(LayerRole.Suit))
				return StudioColorTags.Suit;

			if (clipLayerType.HasFlag(LayerRole.GloveL))
				return StudioColorTags.GloveL;

			if (clipLayerType.HasFlag(LayerRole.GloveR))
				return StudioColorTags.GloveR;

			if (clipLayerType.HasFlag(LayerRole.FaceCapture))
				return StudioColorTags.FaceCapture;

			return StudioColorTags.ColorNotFound;
		}
		
		private void UpdateActiveClipLocomotionState()
		{
			// Starts from default args, so clips of other types, or with no matching constraint,
			// push an empty locomotion state.
			LocomotionFilterArgs filterArgs = new LocomotionFilterArgs();
			
			if (_activeMotion is ActorClip actorClip)
			{
				// Precedence for actor clips: locomotion constraint, then the legacy constraint,
				// then the foot kinematic constraint; the first one found wins.
				if (actorClip.TryGetLocomotionConstraint(out LocomotionConstraint locomotionConstraint))
				{
					filterArgs = new LocomotionFilterArgs(locomotionConstraint);
				}
				else if (actorClip.TryGetLocomotionLegacyConstraint(out LocomotionLegacyConstraint locomotionLegacyConstraint))
				{
					filterArgs = new LocomotionFilterArgs(locomotionLegacyConstraint);
				}
				else if (actorClip.TryGetFootKinematicConstraint(out FootKinematicConstraint footKinematicConstraint))
				{
					filterArgs = new LocomotionFilterArgs(footKinematicConstraint);
				}
			}
			else if(_activeMotion is CharacterClip characterClip)
			{
				LocomotionLegacyConstraint constraint = null;
				
				// For character clips the first layer whose action has a legacy locomotion
				// constraint wins; the rest of the layers are not checked.
				foreach (var baseLayer in characterClip.GetLayers())
				{
					constraint = (LocomotionLegacyConstraint) baseLayer.action.GetFirstConstraintByType(typeof(LocomotionLegacyConstraint));
					if(constraint != null)
						break;
				}
				
				filterArgs = constraint == null ? 
					new LocomotionFilterArgs() 
					: new LocomotionFilterArgs(constraint);
			}

			if (filterArgs == null)
			{
				return;
			}

			// The state is written to the shared UI config as well as to the view, so other
			// listeners on ClipLocomotionFilter see the same filter.
			StudioUIManager.config.ClipLocomotionFilter.Value = filterArgs;
			View.UpdateLocomotionState(filterArgs);
		}

		private void SetAnimationTime(TimeLong time)
		{
			// Does nothing if no world animator controller is set.
			worldAnimationControllerEventVariable.Value?.GoTo(time);
		}

		public void LayerMoveRequest(LayerEditEventArgs e)
		{
			CallRangeChangeCommand(e);
		}

		public void LayerTrimRequest(LayerEditEventArgs e)
		{
			CallLayerTrimCommand(e);
		}

		public void UpdateLocomotionSegmentsRequest(UpdateLocomotionSegmentsEventArgs e)
		{
			GenerateLocomotionSegments(e);
		}

		public bool IsLocomotionActive(BaseLayer layer) => layer.IsLocomotionActive();

		public void RequestAddSegment(LayerSegmentAddRequestEventArgs eventArgs)
		{
			// Throws if the UI layer is not in the map, for example after the layer list was
			// rebuilt. It also needs GenerateLocomotionSegments to have filled this foot's
			// manager.
			BaseLayer layer = _layersMap[eventArgs.Layer];

			// The manager adds the segment to its curve and returns the edit operations that
			// EditBoolCurve applies to the layer's action.
			_segmentManagers[layer][(int) eventArgs.Foot].AddSegment(out List<EditCurveOperation> operations, eventArgs.RequestedTime);

			_activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int) eventArgs.Foot].GetCurve(), operations);

			// Post-processing is requested at a single point a fixed amount before the requested
			// time, not at the requested time itself.
			TimeLong change = eventArgs.RequestedTime - new TimeLong(10, 100d);

			_activeScene.postProcessController.ChangeRequest(layer, new TimeRangeLong(change, change));

			View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int) eventArgs.Foot].GenerateSegments(), eventArgs.Foot));
			_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_CREATED);
		}

		public void RequestSegmentMove(LayerSegmentEditRequestEventArgs eventArgs)
		{
			BaseLayer layer = _layersMap[eventArgs.Layer];

			// The offset is applied as a move of the whole segment or as a resize of the side
			// being dragged.
			_segmentManagers[layer][(int) eventArgs.Foot].MoveSegment(out List<EditCurveOperation> operations, eventArgs.Segment, new TimeLong(eventArgs.Offset), eventArgs.Side);

			TimeLong updatedTimeInMs;

			if (eventArgs.Side == ResizeHandlerSide.Left)
			{
				// Picks the earlier of start plus offset and start minus offset. With a start of
				// 1000 and an offset of 200 that is 800, and the same holds for negative offsets.
				updatedTimeInMs = TimeLong.Min(eventArgs.Segment.startKey.time + eventArgs.Offset, eventArgs.Segment.startKey.time - eventArgs.Offset);
				_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_RESIZED);
			}
			else if(eventArgs.Side == ResizeHandlerSide.Right)
			{
				// Same rule applied to the end key: the earlier of end plus and minus the offset.
				updatedTimeInMs = TimeLong.Min(eventArgs.Segment.endKey.time + eventArgs.Offset, eventArgs.Segment.endKey.time - eventArgs.Offset);
				_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_RESIZED);
			}
			else
			{
				// A move with no resize side uses the start key like a left resize, but records a
				// move event instead of a resize event.
				updatedTimeInMs = TimeLong.Min(eventArgs.Segment.startKey.time + eventArgs.Offset, eventArgs.Segment.startKey.time - eventArgs.Offset);
				_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_MOVED);
			}

			_activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int) eventArgs.Foot].GetCurve(), operations);

			// Post-processing is requested only at the single time computed above.
			_activeScene.postProcessController.ChangeRequest(layer, new TimeRangeLong(updatedTimeInMs, updatedTimeInMs));

			View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int) eventArgs.Foot].GenerateSegments(), eventArgs.Foot));
		}

		public void RequestSegmentRemove(LayerSegmentEditRequestEventArgs eventArgs)
		{
			BaseLayer layer = _layersMap[eventArgs.Layer];

			// Unlike add and move, removal returns its operations directly rather than through an
			// out parameter.
			List<EditCurveOperation> operations = _segmentManagers[layer][(int) eventArgs.Foot].RemoveSegment(eventArgs.Segment);

			_activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int) eventArgs.Foot].GetCurve(), operations);

			// The request point is the removed segment's start key.
			_activeScene.postProcessController.ChangeRequest(layer, new TimeRangeLong(eventArgs.Segment.startKey.time, eventArgs.Segment.startKey.time));

			View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int) eventArgs.Foot].GenerateSegments(), eventArgs.Foot));
			_mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_DELETED);
		}

		public void CalculateUpdatedLayerRanges()
		{
			// Recomputes ranges for every mapped layer; the view reads the updated UILayer fields
			// on its next refresh.
			foreach (var layerPair in _layersMap)
			{
				UpdateLayerRanges(layerPair.Value, layerPair.Key);
			}
		}

		private void UpdateLayerRanges(BaseLayer layer, UILayer uiLayer)
		{
			// Zero ranges remain when the layer has no action or is not a time action layer.
			TimeLong rangeStart = TimeLong.zero;
			TimeLong rangeEnd = TimeLong.zero;
			
			TimeLong dataRangeStart = TimeLong.zero;
			TimeLong dataRangeEnd = TimeLong.zero;

			if (layer.action != null)
			{
				if (layer is BaseTimeActionLayer timeActionTarget)
				{
					// range holds the trimmed extent, while clipTimeStart and clipTimeEnd hold the
					// untrimmed data extent.
					timeActionTarget.GetRangeStartEnd(ref rangeStart, ref rangeEnd);
					timeActionTarget.GetUntrimmedRangeStartEnd(ref dataRangeStart, ref dataRangeEnd);
				}
			}

			uiLayer.clipTimeStart = dataRangeStart;
			uiLayer.clipTimeEnd = dataRangeEnd;
			
			uiLayer.range = new TimeRangeLong(rangeStart, rangeEnd);
		}

		private void GenerateLocomotionSegments(UpdateLocomotionSegmentsEventArgs eventArgs)
		{
			BaseLayer layer = _layersMap[eventArgs.Layer];

			// Builds fresh left and right bool curves from the layer; each is cast to FloatCurve
			// below.
			layer.GenerateLocomotionCurves(out IAnimationCurve leftFootBoolCurve, 
				out IAnimationCurve rightFootBoolCurve);

			// Only Left and Right are handled; any other Foot value throws.
			foreach (Foot foot in Enum.GetValues(typeof(Foot)))
			{
				int i = (int) foot;
				_footCurves[layer][i] = foot switch
				{
					Foot.Left => (FloatCurve) leftFootBoolCurve,
					Foot.Right => (FloatCurve) rightFootBoolCurve,
					_ => throw new NotImplementedException(foot.ToString())
				};

				// The lambda captures this foot and UI layer, so later curve edits route to the
				// right foot's segments.
				_footCurves[layer][i].onChangeRequested +=
					(object sender, TimeLong time) => { Curve_onChangeRequested(foot, time, eventArgs.Layer); };

				// A new manager replaces any earlier one for this foot and wraps the curve just
				// generated.
				_segmentManagers[layer][i] = new BooleanCurveSegmentManager(_footCurves[layer][i], layer);

				if (TryGenerateBoolCurveSegments(eventArgs.Layer, foot, out var generatedSegments))
				{
					View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(generatedSegments, foot));
				}
			}
		}

		/// <summary>
		/// Gets an object to draw locomotion gizmos over the gameView, depending introspection this could be null so can't assume
		/// </summary>
		/// <param name="uiLayer">The UI layer to check</param>
		/// <returns>The object that can handle the drawing</returns>
		public LayerLocomotionFootGizmosDrawer GetLocomotionGizmoDrawer(UILayer uiLayer)
		{
			var layer = _layersMap[uiLayer];

			if (!layer.TryGetMainTargetEntityComponent(out NewtonComponent newtonComponent))
			{
				return null;
			}

			BipedGaitContainerComponent footGaitAnalyzerComponent = newtonComponent.locomotionComponent
				.footGaitAnalyzerComponent;

			// Legacy and foot kinematic constraints take priority over the newer locomotion
			// constraint and need foot paths from the layer's curve shortcuts.
			if (layer.IsLocomotionLegacyConstraintAvailable(out _) ||
			    layer.IsFootKinematicConstraintAvailable(out _))
			{
				AnimatablePath leftFootAnimatablePath = null;
				AnimatablePath rightFootAnimatablePath = null;

				// A missing "Left Foot" or "Right Foot" shortcut leaves that path null instead of
				// failing.
				CurveReference leftFootCurveBinding = layer.curveShortcuts.Find(x => x.Label == "Left Foot");
				if (leftFootCurveBinding != null)
				{
					leftFootAnimatablePath = layer.GetAnimatableTarget(leftFootCurveBinding.AnimatableKey)
						.target
						.component
						.ResolvePath(leftFootCurveBinding.CurvePath);
				}

				CurveReference rightFootCurveBinding = layer.curveShortcuts.Find(x => x.Label == "Right Foot");
				if (rightFootCurveBinding != null)
				{
					rightFootAnimatablePath = layer.GetAnimatableTarget(rightFootCurveBinding.AnimatableKey)
						.target
						.component
						.ResolvePath(rightFootCurveBinding.CurvePath);
				}

				return new LayerLocomotionLegacyFootGizmosDrawer(
					footGaitAnalyzerComponent,
					leftFootAnimatablePath,
					rightFootAnimatablePath);
			}

			if (layer.IsLocomotionConstraintAvailable(out _))
			{
				// The newer constraint needs only the gait analyzer.
				return new LayerLocomotionFootGizmosDrawer(footGaitAnalyzerComponent);
			}

			return null;
		}

		private void Curve_onChangeRequested(Foot foot, TimeLong e, UILayer layer)
		{
			// Skips the update when the layer has left the map or its manager is not built yet.
			if (!TryGenerateBoolCurveSegments(layer, foot, out var generatedSegments))
			{
				return;
			}

			// Post-processing is requested at the single time the curve reported as changed.
			_activeScene.postProcessController.ChangeRequest(_layersMap[layer], new TimeRangeLong(e, e));

			View.UpdateLocomotionSegments(layer, new LocomotionSegmentsUpdatedEventArgs(generatedSegments, foot));
		}

		private bool TryGenerateBoolCurveSegments(UILayer layer, Foot foot, out List<BoolCurveSegment> generatedSegments)
		{
			generatedSegments = null;

			if(!_layersMap.TryGetValue(layer, out BaseLayer baseLayer))
			{
				return false;
			}

			BooleanCurveSegmentManager[] segmentArray = _segmentManagers[baseLayer];

			// Guards against layers missing from the map, an unset array, and an unfilled foot
			// slot, returning false with null segments in each case.
			if(segmentArray == null)
			{
				return false;
			}

			BooleanCurveSegmentManager segmentManager = segmentArray[(int) foot];

			if(segmentManager == null)
			{
				return false;
			}

			generatedSegments = segmentManager.GenerateSegments();

			return true;
		}

		private void UpdateLocomotionCache(AnimationClip animationClip, TimeRangeLong newRange)
		{
			// Only actor clips that have a suit layer take part; any other clip returns without
			// requesting anything.
			var actorClip = animationClip as ActorClip;

			if(actorClip == null)
			{
				return;
			}

			TimeActionInstanceLayer smartsuitProLayer = actorClip.GetSmartsuitProLayer();

			if (smartsuitProLayer == null)
			{
				return;
			}

			TimeLong clipRangeStart, clipRangeEnd;
			clipRangeStart = clipRangeEnd = TimeLong.zero;
			
			smartsuitProLayer.GetTimeTransformStartEnd(ref clipRangeStart, ref clipRangeEnd);

			// Takes the union of the suit layer's current time range and the requested range. For
			// example, 2–8 and 5–12 give 2–12, so both the old and the new extents are
			// post-processed.
			clipRangeStart = TimeLong.Min(clipRangeStart, newRange.start);
			clipRangeEnd = TimeLong.Max(clipRangeEnd, newRange.end);

			_activeScene.postProcessController.ChangeRequest(smartsuitProLayer,
				new TimeRangeLong(clipRangeStart, clipRangeEnd));
		}

		private void CallRangeChangeCommand(LayerEditEventArgs eventArgs)
		{
			// The cache update runs before the range command, while the suit layer still reports
			// its previous range.
			UpdateLocomotionCache(_activeMotion, eventArgs.Range);

			_activeScene.RangeChangeCommand(_activeMotion, _layersMap[eventArgs.Layer], eventArgs.Range);

			// Passes both the requested range and the UI layer's current range.
			_mixPanelTrackingManager.TrackClipLayerMoved(_activeMotion.guid, eventArgs.Range, eventArgs.Layer.range);
		}

		private void CallLayerTrimCommand(LayerEditEventArgs eventArgs)
		{
			// Only time action layers can be trimmed; any other layer is ignored without error.
			if (!(_layersMap[eventArgs.Layer] is BaseTimeActionLayer layer))
			{
				return;
			}

			// The active motion is read once into currentClip, so the cache update, the trim
			// command and the tracking call all use the same clip.
			AnimationClip currentClip = _activeMotion;

			UpdateLocomotionCache(currentClip, eventArgs.Range);

			_activeScene.TrimLayerCommand(currentClip, layer, eventArgs.Range);

			_mixPanelTrackingManager.TrackClipLayerResized(currentClip.guid, eventArgs.Range, layer.range);
		}
	}
}
