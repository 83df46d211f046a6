/*
 * Classifies an entity by the first matching component, checked in a fixed order: actor,
 * character, Coil Pro, device, animatable prop, and otherwise generic.
 */
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using EntityTypes.Enums;

namespace Entities.Helper
{
    public static class EntityTypeHelper
    {
        /// <summary>What an entity is, judged from its components.</summary>
        public static EntityType GetEntityType(this Entity entity)
        {
            if (entity == null)
                return EntityType.NotDefined;
            // The order settles overlaps: an entity with both Newton and Humanoid components
            // counts as an Actor.
            if (entity.TryGetComponent<NewtonComponent>(out _))
                return EntityType.Actor;
            if (entity.TryGetComponent<HumanoidComponent>(out _))
                return EntityType.Character;
            if (entity.TryGetComponent<CoilProComponent>(out _))
                return EntityType.Coil;
            if (entity.TryGetComponent<BaseLiveInputComponent>(out _))
                return EntityType.Device;
            return entity.TryGetComponent<AnimatableComponent>(out _) ? EntityType.Prop : EntityType.GenericEntity;
        }
    }
}
