using System;
using Entities.Components;

namespace Entities.Events
{
    /// <summary>A watched property of a component changed; <see cref="Key"/> is the id its watch was registered with.</summary>
    public class ComponentPropertyChangedEvent : EventArgs
    {
        public ComponentPropertyChangedEvent(int key, EntityComponent component, string propertyName, object value)
        {
            Key = key;
            Component = component;
            PropertyName = propertyName;
            Value = value;
        }

        public int Key { get; }
        public EntityComponent Component { get; }
        public string PropertyName { get; }
        public object Value { get; }
    }
}
