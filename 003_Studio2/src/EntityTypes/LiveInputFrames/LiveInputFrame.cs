using System.Collections.Generic;
using System.Numerics;

namespace EntityTypes.LiveInputFrames
{
    /// <summary>One frame of live input from a device: local bone poses by bone name and face weights by shape name.</summary>
    public class LiveInputFrame
    {
        public LiveInputFrame(TimeLong time)
        {
            this.time = time;
        }

        /// <summary>The device's timestamp of the frame.</summary>
        public TimeLong time { get; }

        public Dictionary<string, BonePose> bones { get; } = new Dictionary<string, BonePose>();

        public Dictionary<string, float> blendshapes { get; } = new Dictionary<string, float>();
    }

    /// <summary>A bone's local pose; a pose without a position (a sensor sends only its rotation) turns the bone and leaves its offset.</summary>
    public readonly struct BonePose
    {
        public BonePose(Vector3? position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3? position { get; }
        public Quaternion rotation { get; }
    }
}
