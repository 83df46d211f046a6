using System;

namespace Entities.Abstractions.Events
{
    /// <summary>
    /// An item moved inside an event list from one index to another.
    /// </summary>
    public class EventArgsMovedObject<T> : EventArgs
    {
        public readonly T value;
        public readonly int previousIndex;
        public readonly int nextIndex;

        public EventArgsMovedObject(T value, int previousIndex, int nextIndex)
        {
            this.value = value;
            this.previousIndex = previousIndex;
            this.nextIndex = nextIndex;
        }
    }
}
