using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;

namespace Entities.Persistence
{
    public partial class World
    {
        public BaseLiveAction GetLiveActionByDeviceID(string deviceId) =>
            animation.sceneLiveActions.FirstOrDefault(a => a.DeviceID == deviceId);

        public bool IsLiveActionManuallyPaired(BaseLiveAction liveAction) => IsLiveActionManuallyPaired(liveAction, out _);

        /// <summary>Whether a live action is paired to an actor of this world, and to which.</summary>
        public bool IsLiveActionManuallyPaired(BaseLiveAction liveAction, out NewtonComponent pairedNewton)
        {
            pairedNewton = liveAction?.pairedTarget?.GetComponent<NewtonComponent>();
            return pairedNewton != null && pairedNewton.GetPairedLiveActions().Contains(liveAction);
        }

        /// <summary>The live action of a kind that feeds an entity (its device entity or the actor it is paired to).</summary>
        public T FindLiveActionFor<T>(AnimatableComponent animatable) where T : BaseLiveAction =>
            animation.sceneLiveActions.OfType<T>().FirstOrDefault(a => a.liveInputEntity == animatable.entity || a.pairedTarget == animatable.entity);

        /// <summary>The live clips a recording would take: those of the given actors (all when null) with a live paired device.</summary>
        public List<AnimationClip> GetRecordableClips(IEnumerable<NewtonComponent> actors) =>
            (actors ?? GetActors())
            .Where(n => n.GetPairedLiveActions().Any(a => a.IsDataReceiverLive()))
            .Select(n => (AnimationClip)n.GetLiveClip())
            .ToList();

        public IEnumerable<Entity> GetCurrentExposedEntities(ExposedEntityOptions options) =>
            RootEntities.Where(e => options?.Includes(e) ?? true).ToList();

        public IEnumerable<BaseLiveInputComponent> GetUniqueLiveInputComponents(ExposedEntityOptions options)
        {
            var exposed = GetCurrentExposedEntities(options).ToHashSet();
            return animation.sceneLiveActions
                .Where(a => a.pairedTarget != null && exposed.Contains(a.pairedTarget))
                .Select(a => a.GetLiveInputComponent<BaseLiveInputComponent>())
                .Where(c => c != null)
                .Distinct()
                .ToList();
        }

        public List<NewtonComponent> GetActors() => RootEntities.Select(e => e.GetComponent<NewtonComponent>()).Where(n => n != null).ToList();

        /// <summary>A floor position for a new actor: the first point on a 1 m grid around the origin at least 1 m from every actor.</summary>
        public Vector3 GetFreeNewtonPosition()
        {
            var taken = GetActors().Select(a => a.entity.transform.position).ToList();
            for (var ring = 0; ; ring++)
            {
                for (var x = -ring; x <= ring; x++)
                {
                    foreach (var z in new[] { -ring, ring })
                    {
                        var candidate = new Vector3(x, 0f, z);
                        if (taken.All(p => Vector2.Distance(new Vector2(p.X, p.Z), new Vector2(candidate.X, candidate.Z)) >= 1f))
                            return candidate;
                    }
                }
            }
        }

        public CoilProComponent GetCoilPro() => entities.Select(e => e.GetComponent<CoilProComponent>()).FirstOrDefault(c => c != null);
    }
}
