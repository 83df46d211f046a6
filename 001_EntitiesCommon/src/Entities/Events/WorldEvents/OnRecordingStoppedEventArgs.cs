using System;
using Entities.Animation.ClipPlayer;

namespace Entities.Events.WorldEvents
{
    public class OnRecordingStoppedEventArgs : EventArgs
    {
        public OnRecordingStoppedEventArgs(IClipPlayer recordedClip)
        {
            RecordedClip = recordedClip;
        }

        /// <summary>The clip made from the recording, or null when nothing was kept.</summary>
        public IClipPlayer RecordedClip { get; }
    }
}
