using System.Collections.Generic;
using System.Linq;
using Entities.Animation;

namespace Entities.Helper
{
    public static class ClipExtensions
    {
        /// <summary>The entities the clips animate (their main targets), each once.</summary>
        public static IEnumerable<Entity> GetClipEntities(this IEnumerable<AnimationClip> clips) =>
            clips.Select(c => c.TryGetMainTargetEntity(out Entity e) ? e : null).Where(e => e != null).Distinct();
    }
}
