/*
 * Builds and tracks the outliner's clip items for the scene's clip players and passes clip-level
 * events on to its owner. A UIClip and its IClipPlayer are stored under the same Guid, the
 * player's guid, in two dictionaries. A ClipMotionHandler holds the per-animation-clip motions
 * that each UIClip shows. Creating a clip hooks the player's rename event and the UIClip's
 * export-selection event and sets each motion's target actor. RemoveUIClip undoes these steps and
 * detaches the item from its folder and the view. Lookups also accept the guid of an inner
 * animation clip in place of a player's guid.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Helper;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Serilog;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipHandler
    {
        /// <summary>
        /// Keyed by the clip player's guid, the same key used by _guidToIClipPlayerDict, because
        /// the UIClip is built with clipPlayer.guid.
        /// </summary>
        private readonly Dictionary<Guid, UIClip> _guidToUIClipDict = new Dictionary<Guid, UIClip>();
        private readonly Dictionary<Guid, IClipPlayer> _guidToIClipPlayerDict = new Dictionary<Guid, IClipPlayer>();
        private readonly ILogger _logger;
        /// <summary>
        /// Owns the motion and animation-clip maps. Its change event is relayed through
        /// onClipMotionChanged only while a scene is set.
        /// </summary>
        private readonly ClipMotionHandler _motionHandler;

        public event EventHandler<ClipMotionChangedArgs> onClipMotionChanged;
        public event EventHandler<UIClip> onClipSelectedForExportChanged;
        IStudioScene _activeScene;
        ISceneOutlinerView _view;

        public ClipHandler()
        {
            _logger = Logger.GetLogger<ClipHandler>();
            _motionHandler = new ClipMotionHandler();
        }

        public void SetView(ISceneOutlinerView view)
        {
            _view = view;
        }

        public void SetActiveScene(IStudioScene scene)
        {
            // Unsubscribing before subscribing keeps exactly one handler attached when the scene
            // is switched. Setting a null scene leaves the relay detached.
            if (_activeScene != null)
            { 
                _motionHandler.onClipMotionChanged -= _motionHandler_onClipMotionChanged;
            }

            _activeScene = scene;

            if (_activeScene != null)
            {
                _motionHandler.onClipMotionChanged += _motionHandler_onClipMotionChanged;
            }
        }

        private void _motionHandler_onClipMotionChanged(object sender, ClipMotionChangedArgs e)
        {
            onClipMotionChanged?.Invoke(this, e);
        }

        public void ClearClipDictionaries()
        {
            _guidToUIClipDict.Clear();
            _guidToIClipPlayerDict.Clear();
            _motionHandler.ClearDictionaries();
        }

        public UIClip CreateUIClipFromIClipPlayer(IClipPlayer clip, ActorHandler actorHandler)
        {
            // A clip player that is already registered reuses its existing UIClip, so adding it to
            // the view again does not subscribe events twice or hit duplicate-key Adds.
            var uiClip = _guidToUIClipDict.ContainsKey(clip.guid) ? _guidToUIClipDict[clip.guid] : ConvertIClipPlayerToUIClip(clip, actorHandler);
            _view.AddOutlinerItem(uiClip);
            return uiClip;
        }

        private UIClip ConvertIClipPlayerToUIClip(IClipPlayer clipPlayer, ActorHandler actorHandler)
        {
            // Keeps the UIClip's label in sync when the player is renamed in the scene.
            // RemoveUIClip removes this handler.
            clipPlayer.onClipPlayerRenamed += Clip_onClipPlayerRenamed;

            var dragandDropObj = new DragAndDropSenderInitializationArgs(DragAndDropObjectType.CLIP, clipPlayerToSend: clipPlayer);
            // The motions are created while the arguments are evaluated, which registers every
            // animation clip in _motionHandler. SetTargetActors below depends on that, because
            // GetAnimationClipWithGuid throws for clips it does not know. The duration is
            // converted from the player's time value to float seconds.
            var uiClip = new UIClip(clipPlayer.name,
                                    clipPlayer.guid,
                                    dragandDropObj,
                                    (float)clipPlayer.GetDuration().GetSeconds(),
                                    clipPlayer.clipType == ClipType.AniMate,
                                    CoilProHelper.IsCoilProAttached(clipPlayer, out _),
                                    _motionHandler.CreateUIClipMotions(clipPlayer, actorHandler));
            _guidToUIClipDict.Add(clipPlayer.guid, uiClip);
            _guidToIClipPlayerDict.Add(uiClip.Guid, clipPlayer);

            uiClip.onSelectedForExportChanged += UiClip_onSelectedForExportChanged;
            SetTargetActors(uiClip, actorHandler);

            return uiClip;
        }

        public void RemoveUIClip(UIClip uiClip, ClipFolderHandler clipFolderHandler)
        {
            // Resolves the player first so that its event and its motions can be released before
            // the dictionary entries are dropped.
            var clipToRemove = GetIClipPlayerWithGuid(uiClip.Guid);
            clipToRemove.onClipPlayerRenamed -= Clip_onClipPlayerRenamed;

            _motionHandler.RemoveUIClipMotions(clipToRemove);

            _guidToUIClipDict.Remove(uiClip.Guid);
            _guidToIClipPlayerDict.Remove(uiClip.Guid);

            uiClip.onSelectedForExportChanged -= UiClip_onSelectedForExportChanged;

            // Only clip players that are SceneElements can sit in a folder. For those, the UI item
            // is also detached from the folder item the scene reports.
            if (clipToRemove is SceneElement se && _activeScene.IsInFolder(se, out FolderId folderId))
            {
                clipFolderHandler.GetUIClipFolderFromStudioFolderId(folderId).RemoveChildItem(uiClip);
            }

            _view.RemoveOutlinerItem(uiClip);
        }

        public List<IClipPlayer> GetClipsList()
        {
            // A copy, so callers can iterate it while clips are removed.
            return new List<IClipPlayer>(_guidToIClipPlayerDict.Values);
        }

        public UIClip GetUIClipWithGuid(Guid guid)
        {
            // The first lookup uses the player's guid. If it fails, the guid is treated as an
            // animation clip's guid, mapped to its owning player, and the lookup is retried with
            // that player's guid.
            if (_guidToUIClipDict.TryGetValue(guid, out UIClip uiClip)) return uiClip;

            // Try and get with clip guid instead of clipPlayer guid for backward compatability
            if (_guidToUIClipDict.TryGetValue(GetIClipPlayerWithGuid(guid).guid, out uiClip)) return uiClip;

            throw new Exception("Clip not present in clipHandler dictionary");
        }

        public IClipPlayer GetIClipPlayerWithGuid(Guid guid)
        {
            if (_guidToIClipPlayerDict.TryGetValue(guid, out IClipPlayer clip)) return clip;

            // Try and get with clip guid instead of clipPlayer guid for backward compatability
            foreach (var clipPlayer in _guidToIClipPlayerDict.Values)
            {
                foreach (var clo in clipPlayer.GetClips())
                {
                    if (clo.guid == guid) return clipPlayer;
                }
            }

            throw new Exception("Clip not present in clipHandler dictionary");
        }

        public UIClipMotion GetUIClipMotionWithGuid(Guid guid)
        {
            return _motionHandler.GetUIClipMotionWithGuid(guid);
        }

        public AnimationClip GetAnimationClipWithGuid(Guid guid)
        {
            return _motionHandler.GetAnimationClipWithGuid(guid);
        }

        private void Clip_onClipPlayerRenamed(object sender, string e)
        {
            var clipPlayer = sender as IClipPlayer;
            // Reads the new name from the player itself rather than from the event argument.
            _guidToUIClipDict[clipPlayer.guid].SetName(clipPlayer.name);
        }

        private void UiClip_onSelectedForExportChanged(object sender, bool e)
        {
            onClipSelectedForExportChanged?.Invoke(this, sender as UIClip);
        }

        public void RenameClipInScene(RenameEntryArgs renameArgs)
        {
            var uiClipToRename = renameArgs.Entry as UIClip;
            var clipPlayerToRename = _guidToIClipPlayerDict[uiClipToRename.Guid];

            // if ClipGroup, rename the group, otherwise rename the single clip
            if (clipPlayerToRename is ClipGroup clipGroup)
            {
                _activeScene.RenameClipGroup(clipGroup, renameArgs.NewName);
                return;
            }

            // A player that is not a ClipGroup is renamed through its first clip only, so GetClips
            // must contain at least one clip.
            _activeScene.RenameClip(clipPlayerToRename.GetClips()[0], renameArgs.NewName);
        }

        public void GetContextMenuItems(ISceneOutlinerItem sceneLeftPanelItem, List<StudioFolder> foldersInScene, List<UIActor> actorsInScene)
        {
            IClipPlayer clipPlayer = _guidToIClipPlayerDict[sceneLeftPanelItem.Guid];
            ClipContextMenuBuilder builder = new ClipContextMenuBuilder(sceneLeftPanelItem as UIClip, clipPlayer, _activeScene, foldersInScene, actorsInScene);
            sceneLeftPanelItem.SetContextMenuItems(builder.GetContextMenuItems());
        }

        public void RemoveTargetActorFromClips(UIActor removedActor)
        {
            // Only clips that currently contain the actor are changed. The others are left as they
            // are.
            foreach (var uiClip in _guidToUIClipDict.Values)
            {
                if (!uiClip.ContainsActor(removedActor))
                    continue;

                RemoveTargetUIActorFromUIClip(uiClip, removedActor);
            }
        }

        public void AddTargetActorToClips(UIActor addedActor)
        {
            foreach (var uiClip in _guidToUIClipDict.Values)
            {
                // An actor is attached to a motion only when that motion's animation clip has a
                // main target entity whose guid equals the actor's Guid. Motions without a main
                // target are skipped.
                foreach (var motion in uiClip.ClipMotions)
                {
                    if (GetAnimationClipWithGuid(motion.Guid).TryGetMainTargetEntity(out Entity targetEntity) && targetEntity.guid == addedActor.Guid)
                        motion.SetTargetActor(addedActor);
                }
            }
        }

        private void RemoveTargetUIActorFromUIClip(UIClip clip, UIActor actor)
        {
            clip.RemoveActor(actor);
        }

        private void SetTargetActors(UIClip uiClip, ActorHandler actorHandler)
        {
            foreach (var motion in uiClip.ClipMotions)
            {
                bool tryGetEntity = GetAnimationClipWithGuid(motion.Guid).TryGetMainTargetEntity(out Entity targetEntity);
                // A motion whose clip has no main target entity gets a null target actor.
                UIActor targetActor = tryGetEntity ? actorHandler.GetUIActorWithGuid(targetEntity.guid) : null;
                motion.SetTargetActor(targetActor);
            }
        }

        public bool TryGetClipMotionByTargetActor(UIClip clip, UIActor targetActor, out UIClipMotion matchedMotion)
        {
            matchedMotion = null;
            // The loop does not stop at the first match, so if several motions target the same
            // actor, the last one is returned.
            foreach (var clipMotion in clip.ClipMotions)
            {
                if (clipMotion.TargetActor == targetActor)
                {
                    matchedMotion = clipMotion;
                }
            }

            return matchedMotion != null;
        }

        public IEnumerable<UIClip> GetUIClipList()
        {
            // Returns the live value collection, not a copy as GetClipsList does, so it reflects
            // later additions and removals.
            return _guidToUIClipDict.Values;
        }
    }
}
