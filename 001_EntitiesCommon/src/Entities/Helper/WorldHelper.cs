using System.Linq;
using Entities.Animation;

namespace Entities.Helper
{
    public static class WorldHelper
    {
        /// <summary>The clip of the world's active clip that animates the actor.</summary>
        public static bool TryGetActorClip(Entity actor, out IActorClip actorClip)
        {
            actorClip = actor?.world?.activeClip?.GetClips().OfType<ActorClip>()
                .FirstOrDefault(c => c.TryGetMainTargetEntity(out Entity target) && target == actor);
            return actorClip != null;
        }
    }
}
