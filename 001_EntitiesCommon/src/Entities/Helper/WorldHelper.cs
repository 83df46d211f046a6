using System.Linq;
using Entities.Animation;
using Entities.Components;

namespace Entities.Helper
{
    public static class WorldHelper
    {
        /// <summary>The clip of the world's active clip that animates the actor; with no active clip, the actor's live clip.</summary>
        public static bool TryGetActorClip(Entity actor, out IActorClip actorClip)
        {
            if (actor?.world != null && actor.world.activeClip == null)
                actorClip = actor.GetComponent<NewtonComponent>()?.GetLiveClip();
            else
                actorClip = actor?.world?.activeClip?.GetClips().OfType<ActorClip>()
                    .FirstOrDefault(c => c.TryGetMainTargetEntity(out Entity target) && target == actor);
            return actorClip != null;
        }
    }
}
