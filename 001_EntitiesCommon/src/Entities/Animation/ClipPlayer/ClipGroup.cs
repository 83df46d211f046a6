/*
 * Plays several clips as one. Its timing is the union of their play ranges, and sampling,
 * reference resolving and entity lookup are passed to each clip in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityTypes;
using Entities.Helper;
using Entities.Persistence;
using Newtonsoft.Json;

namespace Entities.Animation.ClipPlayer
{
    /// <summary>Several clips (one per actor or character) recorded or played together.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ClipGroup : SceneElement, IClipPlayer
    {
        /// <summary>
        /// Auto keeps the type of clip subclasses such as CharacterClip in the save.
        /// </summary>
        [JsonProperty("clips", ItemTypeNameHandling = TypeNameHandling.Auto)]
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        [JsonProperty]
        private ClipType _clipType;

        public ClipGroup() : this("Clip group", ClipType.Blend)
        {
        }

        public ClipGroup(string name, ClipType clipType, IEnumerable<AnimationClip> clips = null)
        {
            this.name = name;
            _clipType = clipType;
            // A null clip sequence leaves the group empty.
            if (clips != null)
                _clips.AddRange(clips);
        }

        public event EventHandler<string> onClipPlayerRenamed;

        public ClipType clipType => _clipType;

        /// <summary>
        /// Returns the group's own list, so changes made by callers change the group.
        /// </summary>
        public List<AnimationClip> GetClips() => _clips;

        public AnimationClip GetFirstValidClip() => _clips.FirstOrDefault(c => c.mainTarget.IsValid);

        /// <summary>
        /// Clips with play ranges 0–5 and 2–8 give 0–8; an empty group gives the default range.
        /// </summary>
        public TimeRangeLong GetPlayRange() => _clips.Count == 0
            ? new TimeRangeLong()
            : new TimeRangeLong(_clips.Min(c => c.playRange.start), _clips.Max(c => c.playRange.end));

        public TimeLong GetDuration() => GetPlayRange().nonNegativeDuration;

        public bool IsEntityWithGuidInClip(Guid entityGuid) => _clips.Any(c => c.IsEntityWithGuidInClip(entityGuid));

        public void Rename(string newName)
        {
            if (name == newName)
                return;

            name = newName;
            onClipPlayerRenamed?.Invoke(this, newName);
        }

        public void Sample(TimeLong time)
        {
            // Clips are sampled in list order, so where two clips write the same bone the later
            // one wins.
            foreach (var clip in _clips)
                clip.Sample(time);
        }

        public void ResolveReferences(World world)
        {
            foreach (var clip in _clips)
                clip.ResolveReferences(world);
        }
    }
}
