/*
 * Immutable event data with a time and a play flag, both set only through the constructor.
 */
using System;
using EntityTypes;

namespace Entities.Animator
{
    public class TimeUpdateEventArgs : EventArgs
    {
        public TimeUpdateEventArgs(TimeLong currentTime, bool isPlaying)
        {
            this.currentTime = currentTime;
            this.isPlaying = isPlaying;
        }

        public TimeLong currentTime { get; }
        public bool isPlaying { get; }
    }
}
