/*
 * Event-argument classes for scene view notifications: folder moves, clip-length totals, actor
 * retargeting, recording state, active clip and motion, outliner selection and clip-motion target
 * changes. Each class only stores what its constructor receives and does no checks or derivation.
 * The first two classes expose public fields, so handlers can reassign those values after
 * construction. The remaining classes expose get-only properties, so their values are fixed once
 * the event is raised.
 */
using System;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Entities3DView;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Holds the item together with both its new and its previous folder, so one handler can update
    /// the source and the destination folder from a single event.
    /// </summary>
    public class ItemFolderChangedEventArgs : EventArgs
    {
        public ISupportsFolder Item;

        public ISceneOutlinerFolder NewFolder;

        public ISceneOutlinerFolder PreviousFolder;

        public ItemFolderChangedEventArgs(
            ISupportsFolder item,
            ISceneOutlinerFolder newFolder,
            ISceneOutlinerFolder previousFolder)
        {
            Item = item;
            NewFolder = newFolder;
            PreviousFolder = previousFolder;
        }
    }

    /// <summary>
    /// The seconds value and the two strings are passed in separately; nothing here derives the
    /// text from TotalClipsSeconds, so the caller must keep them consistent.
    /// </summary>
    public class UpdateClipLengthLimitEventArgs : EventArgs
    {
        public float TotalClipsSeconds;
        public string TotalClipsDurationText;
        public string TotalClipsDurationDescription;

        public UpdateClipLengthLimitEventArgs(float totalClipsSeconds, string totalClipsDurationText, string totalClipsDurationDescription)
        {
            TotalClipsSeconds = totalClipsSeconds;
            TotalClipsDurationText = totalClipsDurationText;
            TotalClipsDurationDescription = totalClipsDurationDescription;
        }
    }

    public class ActorRetargetingChangedEventArgs : EventArgs
    {
        public UIActor Actor { get; }
        public UICharacter RetargetedCharacter { get; }  // null if not retargeted

        /// <summary>
        /// Stores both arguments as given, with no null check, so a null retargetedCharacter
        /// reaches handlers unchanged.
        /// </summary>
        public ActorRetargetingChangedEventArgs(UIActor actor, UICharacter retargetedCharacter)
        {
            Actor = actor;
            RetargetedCharacter = retargetedCharacter;
        }
    }

    public class RecordingAllowedStateChangedEventArgs : EventArgs
    {
        public RecordingAllowedStates State { get; }
        public string Description { get; }
        /// <summary>
        /// Pairs a state value with a free-text description chosen by the raiser of the event.
        /// </summary>
        public RecordingAllowedStateChangedEventArgs(RecordingAllowedStates state, string description)
        {
            State = state;
            Description = description;
        }
    }

    public class RecordingStateChangedEventArgs : EventArgs
    {
        public bool IsRecording { get; }

        public RecordingStateChangedEventArgs(bool isRecording)
        {
            IsRecording = isRecording;
        }
    }

    /// <summary>
    /// Carries the active motion and its UIClipMotion alongside the clip and player, so a clip
    /// change also reports its motion without a separate ActiveMotionChangedEventArgs.
    /// </summary>
    public class ActiveClipChangedEventArgs : EventArgs
    {
        public UIClip ActiveUIClip { get; }
        public IClipPlayer ActiveClipPlayer { get; }
        public AnimationClip ActiveMotion { get; }
        public UIClipMotion ActiveUIClipMotion { get; }

        public ActiveClipChangedEventArgs(UIClip activeClip, IClipPlayer activeClipPlayer, AnimationClip activeMotion, UIClipMotion activeUIClipMotion)
        {
            ActiveUIClip = activeClip;
            ActiveClipPlayer = activeClipPlayer;
            ActiveMotion = activeMotion;
            ActiveUIClipMotion = activeUIClipMotion;
        }
    }

    public class ActiveMotionChangedEventArgs : EventArgs
    {
        public AnimationClip ActiveMotion { get; }
        public UIClipMotion ActiveUIClipMotion { get; }

        public ActiveMotionChangedEventArgs(AnimationClip activeMotion, UIClipMotion activeUIClipMotion)
        {
            ActiveMotion = activeMotion;
            ActiveUIClipMotion = activeUIClipMotion;
        }
    }

    /// <summary>
    /// Carries both the new and the previous outliner item, plus the Entity behind the new one, so
    /// handlers can deselect the old item and act on the new entity together.
    /// </summary>
    public class SelectedSceneItemChangedEventArgs : EventArgs
    {
        public ISceneOutlinerItem NewSelectedItem { get; }
        public ISceneOutlinerItem PrevSelectedItem { get; }
        public Entity NewSelectedEntity { get; }

        public SelectedSceneItemChangedEventArgs(ISceneOutlinerItem newSelectedItem, ISceneOutlinerItem prevSelectedItem, Entity newSelectedEntity)
        {
            NewSelectedItem = newSelectedItem;
            PrevSelectedItem = prevSelectedItem;
            NewSelectedEntity = newSelectedEntity;
        }
    }

    /// <summary>
    /// Links one clip motion to the actor it now targets; the previous target is not included.
    /// </summary>
    public class ClipMotionTargetActorChangedEventArgs : EventArgs
    {
        public UIClipMotion ClipMotion { get; }
        public UIActor NewTargetActor { get; }

        public ClipMotionTargetActorChangedEventArgs(UIClipMotion clipMotion, UIActor newTargetActor)
        {
            ClipMotion = clipMotion;
            NewTargetActor = newTargetActor;
        }
    }
}
