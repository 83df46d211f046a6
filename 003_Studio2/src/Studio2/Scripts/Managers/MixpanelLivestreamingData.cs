/*
 * Plain holder of livestreaming telemetry fields, with public fields and no behavior.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Studio.LiveStreamFrames.Structs;

namespace Studio2.Scripts.Managers
{
    /// <summary>What a "started forwarding" telemetry event reports.</summary>
    public class MixpanelLivestreamingData
    {
        public LiveStreamingTarget Target;
        public bool IsLiveScene;
        /// <summary>
        /// World data and connection items start non-null, so a fresh instance can be read without
        /// null checks.
        /// </summary>
        public MixpanelWorldData WorldData = new MixpanelWorldData();
        public IEnumerable<LiveStreamingConnectionItem> ConnectionItems = new List<LiveStreamingConnectionItem>();
    }
}
