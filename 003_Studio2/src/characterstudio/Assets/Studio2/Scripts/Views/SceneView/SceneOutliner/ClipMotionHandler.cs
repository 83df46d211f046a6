/*
 * Keeps a UI motion entry and its AnimationClip for every animation clip of the registered clip
 * players, keyed by the clip's guid, and reports changes to those clips. CreateUIClipMotions
 * builds the entries in GetClips order and subscribes to each clip's onChangeRequested event. The
 * removal methods unsubscribe that event and drop both entries. A change request becomes one
 * onClipMotionChanged event that carries the clip and its UI motion. ClipMotionChangedArgs is the
 * payload of that event.
 */
using System;
using System.Collections.Generic;
using Entities.Animation;
using Entities.Animation.ClipPlayer;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipMotionHandler
    {
        private readonly Dictionary<Guid, UIClipMotion> _guidToClipMotionDict = new Dictionary<Guid, UIClipMotion>();
        private readonly Dictionary<Guid, AnimationClip> _guidToAnimationClipDict = new Dictionary<Guid, AnimationClip>();
        public event EventHandler<ClipMotionChangedArgs> onClipMotionChanged;

        public void ClearDictionaries()
        {
            _guidToClipMotionDict.Clear();
            _guidToAnimationClipDict.Clear();
        }

        public UIClipMotion CreateUIClipMotion(AnimationClip clip, ActorHandler actorHandler)
        {
            // The target actor is resolved through the actor handler only when the clip has a main
            // target entity. Otherwise it is null. The play range and the layers' minimum and
            // maximum times are copied from the clip when it is created.
            var clipMotion = new UIClipMotion(
                clip.Name, 
                clip.Guid, 
                clip.TryGetMainTargetEntity(out var targetEntity) ? actorHandler.GetUIActorWithGuid(targetEntity.guid) : null,
                clip.playRange,
                clip.GetLayersMinTime(),
                clip.GetLayersMaxTime());

            // Dictionary.Add throws ArgumentException if a clip with this guid is already
            // registered, for example the same clip shared by two players.
            _guidToClipMotionDict.Add(clip.guid, clipMotion);
            _guidToAnimationClipDict.Add(clip.Guid, clip);
            return clipMotion;
        }

        public UIClipMotion[] CreateUIClipMotions(IClipPlayer clipPlayer, ActorHandler actorHandler)
        {
            // The array is sized from GetClips' count and filled in the same order, so motions[i]
            // matches the i-th clip. For example, a group of 3 clips yields a 3-element array.
            var motions = new UIClipMotion[clipPlayer.GetClips().Count];

            int iterator = 0;
            foreach (var clip in clipPlayer.GetClips())
            {
                motions[iterator] = CreateUIClipMotion(clip, actorHandler);
                clip.onChangeRequested += Clip_onChangeRequested;
                iterator += 1;
            }

            return motions;
        }

        public void RemoveUIClipMotions(IClipPlayer clipPlayer)
        {
            foreach(var clip in clipPlayer.GetClips())
            {
                RemoveUIClipMotion(clip);
            }
        }

        public void RemoveUIClipMotion(AnimationClip clip)
        {
            // Throws if the clip was never registered, before anything is unsubscribed or removed.
            var motion = GetUIClipMotionWithGuid(clip.guid);
            clip.onChangeRequested -= Clip_onChangeRequested;
            _guidToClipMotionDict.Remove(motion.Guid);
            _guidToAnimationClipDict.Remove(motion.Guid);
        }

        public UIClipMotion GetUIClipMotionWithGuid(Guid guid)
        {
            if (_guidToClipMotionDict.TryGetValue(guid, out UIClipMotion clipMotion)) return clipMotion;

            throw new Exception($"Clip motion with guid {guid} not present in clipMotionHandler dictionary");
        }

        public AnimationClip GetAnimationClipWithGuid(Guid guid)
        {
            if (_guidToAnimationClipDict.TryGetValue(guid, out AnimationClip clip)) return clip;

            throw new Exception($"AnimationClip with guid {guid} not present in clipMotionHandler dictionary");
        }

        private void Clip_onChangeRequested(object sender, EventArgs e)
        {
            var clip = sender as AnimationClip;
            // The clip must still be registered, or the motion lookup throws inside the event
            // raised by the clip.
            onClipMotionChanged?.Invoke(this, new ClipMotionChangedArgs(clip, GetUIClipMotionWithGuid(clip.guid)));
        }
    }

    /// <summary>
    /// Pairs the changed AnimationClip with the UI motion that shows it, so handlers need no extra
    /// lookup.
    /// </summary>
    public class ClipMotionChangedArgs : EventArgs
    {
        public AnimationClip AnimationClip { get; }
        public UIClipMotion ClipMotion { get; }

        public ClipMotionChangedArgs(AnimationClip animationClip, UIClipMotion clipMotion)
        {
            AnimationClip = animationClip;
            ClipMotion = clipMotion;
        }
    }
}
