/*
 * Event data carrying the entities that a recording which has just started covers.
 */
using System;
using System.Collections.Generic;

namespace Entities.Events.WorldEvents
{
    public class OnRecordingStartedEventArgs : EventArgs
    {
        public OnRecordingStartedEventArgs(IReadOnlyList<Entity> entitiesBeingRecorded)
        {
            EntitiesBeingRecorded = entitiesBeingRecorded;
        }

        public IReadOnlyList<Entity> EntitiesBeingRecorded { get; }
    }
}
