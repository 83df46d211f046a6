/*
 * Serializable description of one live streaming target, holding whether it is forwarded and its
 * list of connections. The display name and the supported data kinds are derived from the target,
 * through its enum description and the helper lookups.
 */
using System;
using Studio.LiveStreamFrames.Structs;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using StudioRuntimes.LiveStreaming;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    [Serializable]
    public class LiveStreamingItem
    {
        public LiveStreamingTarget target;
        public bool isForwarded;
        public EventList<LiveStreamingConnectionItem> liveStreamingConnectionItems = new EventList<LiveStreamingConnectionItem>();

        public string name => target.GetDescription();

        public bool isSupportingFaceCapture => LiveStreamingHelper.SupportsFaceData(target);

        public bool isSupportingSmartGloves => LiveStreamingHelper.SupportsHandData(target);

        public bool isSupportingSmartSuit => LiveStreamingHelper.SupportsBodyData(target);

        public bool isSupportingRetargeting => LiveStreamingHelper.SupportsRetargeting(target);
        
        /// <summary>
        /// Listed targets rank 1 to 11, unlisted ones 100 and Custom 1000. An ascending sort
        /// therefore puts unlisted targets after the listed ones and Custom last.
        /// </summary>
        public int SortOrder => target switch
        {
            LiveStreamingTarget.UnrealLiveLink => 1,
            LiveStreamingTarget.DiGicoDigitalMixingConsoles => 2,
            LiveStreamingTarget.BVHSocketBroadcaster => 3,
            LiveStreamingTarget.VisualStudioCodePlugin => 4,
            LiveStreamingTarget.Blender => 5,
            LiveStreamingTarget.Tobii => 6,
            LiveStreamingTarget.PerceptionNeuron => 7,
            LiveStreamingTarget.Facerig => 8,
            LiveStreamingTarget.Maxon => 9,
            LiveStreamingTarget.FBXSocketBroadcaster => 10,
            LiveStreamingTarget.Unity => 11,
            LiveStreamingTarget.Custom => 1000,
            _ => 100
        };
    }
}
