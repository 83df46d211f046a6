using System;

namespace StudioRuntimes.LiveStreaming
{
    /// <summary>Live-forwarding settings kept in the player prefs (no option is read yet).</summary>
    [Serializable]
    public class LiveForwarderOptions
    {
    }
}
