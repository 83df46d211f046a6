/*
 * Lets internal code announce through the world's events that a recording started, with the
 * entities being recorded, or stopped, with the recorded clip.
 */
using System;
using System.Collections.Generic;
using Entities.Animation.ClipPlayer;
using Entities.Events.WorldEvents;

namespace Entities.Persistence
{
    public partial class World
    {
        public event EventHandler<OnRecordingStartedEventArgs> onRecordingStarted;
        public event EventHandler<OnRecordingStoppedEventArgs> onRecordingStopped;

        internal void RaiseRecordingStarted(IReadOnlyList<Entity> entitiesBeingRecorded)
        {
            // With no subscriber, nothing is raised and no event args are built.
            onRecordingStarted?.Invoke(this, new OnRecordingStartedEventArgs(entitiesBeingRecorded));
        }

        internal void RaiseRecordingStopped(IClipPlayer recordedClip)
        {
            onRecordingStopped?.Invoke(this, new OnRecordingStoppedEventArgs(recordedClip));
        }
    }
}
