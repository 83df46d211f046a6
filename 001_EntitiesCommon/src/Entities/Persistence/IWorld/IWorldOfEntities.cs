using System;
using System.Collections.Generic;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Events;

namespace Entities.Persistence.IWorld
{
    /// <summary>The entities of a scene and the watches on their component properties.</summary>
    public interface IWorldOfEntities
    {
        event EventHandler<ComponentPropertyChangedEvent> OnComponentPropertyValueChanged;

        int RegisterComponentPropertyValueChange(EntityComponent component, string propertyName);

        void UnRegisterComponentPropertyValueChange(int changeId);

        /// <summary>The root entities the options take (all with null).</summary>
        IEnumerable<Entity> GetCurrentExposedEntities(ExposedEntityOptions options);

        /// <summary>The input devices driving the entities the options take, each once.</summary>
        IEnumerable<BaseLiveInputComponent> GetUniqueLiveInputComponents(ExposedEntityOptions options);
    }
}
