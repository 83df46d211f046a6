using System;

namespace EntityTypes.CommandApiTypes
{
    /// <summary>A start or stop recording request of the Command API.</summary>
    public class CommandAPIRecordingInput : EventArgs
    {
        /// <summary>Device time to start or stop at; zero means now.</summary>
        public TimeSpan timespan;
        public string filename;
        /// <summary>On stop: go back to the live view instead of opening the new clip.</summary>
        public bool backToLive;
    }
}
