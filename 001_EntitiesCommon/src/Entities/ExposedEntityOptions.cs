/*
 * Decides by an entity's components whether an operation takes it; by default every kind except
 * devices is taken.
 */
using Entities.Components;
using Entities.Components.LiveInput;

namespace Entities
{
    /// <summary>Which kinds of entity an operation (export, usage figures) takes from a world or clip.</summary>
    public class ExposedEntityOptions
    {
        public bool IncludeActors { get; set; } = true;
        public bool IncludeCharacters { get; set; } = true;
        public bool IncludeProps { get; set; } = true;
        public bool IncludeDevices { get; set; }

        /// <summary>
        /// Checks run in order and the first matching component decides. An entity with both
        /// NewtonComponent and HumanoidComponent follows IncludeActors; one with none of the three
        /// follows IncludeProps.
        /// </summary>
        public bool Includes(Entity entity)
        {
            if (entity.TryGetComponent<NewtonComponent>(out _))
                return IncludeActors;
            if (entity.TryGetComponent<HumanoidComponent>(out _))
                return IncludeCharacters;
            if (entity.TryGetComponent<BaseLiveInputComponent>(out _))
                return IncludeDevices;
            return IncludeProps;
        }
    }
}
