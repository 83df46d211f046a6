using System;

namespace Entities.Abstractions.Events
{
    /// <summary>
    /// An item and the index at which it was added to or removed from an event list.
    /// </summary>
    public class EventArgsObjectIndex<T> : EventArgs
    {
        public readonly T value;
        public readonly int index;

        public EventArgsObjectIndex(T value, int index)
        {
            this.value = value;
            this.index = index;
        }
    }
}
