using System;
using System.Collections.Generic;
using EntityTypes;
using Entities.Helper;
using Entities.Persistence;

namespace Entities.Animation.ClipPlayer
{
    /// <summary>Something the timeline plays: a single clip or a group of clips played together.</summary>
    public interface IClipPlayer : ISceneElement
    {
        ClipType clipType { get; }

        event EventHandler<string> onClipPlayerRenamed;

        List<AnimationClip> GetClips();

        AnimationClip GetFirstValidClip();

        TimeRangeLong GetPlayRange();

        TimeLong GetDuration();

        bool IsEntityWithGuidInClip(Guid entityGuid);

        void Rename(string newName);

        /// <summary>Poses the clips' targets at a time of the play range.</summary>
        void Sample(TimeLong time);

        /// <summary>Re-links references to the components of a loaded world.</summary>
        void ResolveReferences(World world);
    }
}
