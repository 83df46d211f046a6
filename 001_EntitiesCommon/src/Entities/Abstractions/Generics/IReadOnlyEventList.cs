using System;
using System.Collections;
using Entities.Abstractions.Events;

namespace Entities.Abstractions.Generics
{
    /// <summary>
    /// A list seen without its item type that tells its listeners about every change.
    /// </summary>
    public interface IReadOnlyEventList : ICollection
    {
        event EventHandler<object> onObjectAdded;
        event EventHandler<object> onObjectRemoved;
        event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;

        /// <summary>
        /// Raised with true before several items change at once and with false when they all have.
        /// </summary>
        event EventHandler<bool> onMultipleItemSyncing;

        object this[int index] { get; }

        Type GetDataType();
    }
}
