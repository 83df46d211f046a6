/*
 * Tells, per streaming target, which captured data it takes: face and retargeting by listing
 * supported targets, body and hand by listing excluded ones.
 */
using Studio.LiveStreamFrames.Structs;

namespace StudioRuntimes.LiveStreaming
{
    /// <summary>Which kinds of captured data each live-streaming target can receive.</summary>
    public static class LiveStreamingHelper
    {
        /// <summary>
        /// Only these seven targets get face data; any target not listed gets false.
        /// </summary>
        public static bool SupportsFaceData(LiveStreamingTarget target)
        {
            switch (target)
            {
                case LiveStreamingTarget.UnrealLiveLink:
                case LiveStreamingTarget.Blender:
                case LiveStreamingTarget.Unity:
                case LiveStreamingTarget.Facerig:
                case LiveStreamingTarget.Maxon:
                case LiveStreamingTarget.Tobii:
                case LiveStreamingTarget.Custom:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Hand data requires body data, so Facerig and Tobii fail through SupportsBodyData and
        /// DiGicoDigitalMixingConsoles is excluded on top; e.g. Unity gives true, Tobii false.
        /// </summary>
        public static bool SupportsHandData(LiveStreamingTarget target)
        {
            return SupportsBodyData(target) && target != LiveStreamingTarget.DiGicoDigitalMixingConsoles;
        }

        /// <summary>
        /// Works by exclusion, so any target other than Facerig and Tobii, including ones not named
        /// anywhere here, gets true.
        /// </summary>
        public static bool SupportsBodyData(LiveStreamingTarget target)
        {
            return target != LiveStreamingTarget.Facerig && target != LiveStreamingTarget.Tobii;
        }

        /// <summary>
        /// The face-data list without Facerig and Tobii.
        /// </summary>
        public static bool SupportsRetargeting(LiveStreamingTarget target)
        {
            switch (target)
            {
                case LiveStreamingTarget.UnrealLiveLink:
                case LiveStreamingTarget.Blender:
                case LiveStreamingTarget.Unity:
                case LiveStreamingTarget.Maxon:
                case LiveStreamingTarget.Custom:
                    return true;
                default:
                    return false;
            }
        }
    }
}
