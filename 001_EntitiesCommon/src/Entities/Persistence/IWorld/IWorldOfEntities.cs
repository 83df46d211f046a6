using System;
using Entities.Components;
using Entities.Events;

namespace Entities.Persistence.IWorld
{
    /// <summary>The entities of a scene and the watches on their component properties.</summary>
    public interface IWorldOfEntities
    {
        event EventHandler<ComponentPropertyChangedEvent> OnComponentPropertyValueChanged;

        int RegisterComponentPropertyValueChange(EntityComponent component, string propertyName);

        void UnRegisterComponentPropertyValueChange(int changeId);
    }
}
