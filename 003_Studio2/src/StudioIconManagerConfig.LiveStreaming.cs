/*
 * Adds the live-streaming icon set to the icon configuration: one serialized sprite per
 * live-streaming target, filled in the Inspector.
 */
using System;
using Studio.LiveStreamFrames.Structs;
using UnityEngine;

public partial class StudioIconManagerConfig
{
    [Serializable]
    public class LiveStreamingIcons
    {
        /// <summary>Icon of each live-streaming target (plugin).</summary>
        public SerializedDictionary<LiveStreamingTarget, Sprite> livestreamingPlugins = new SerializedDictionary<LiveStreamingTarget, Sprite>();
    }

    public LiveStreamingIcons liveStreamingIcons = new LiveStreamingIcons();
}
