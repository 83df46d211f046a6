/*
 * A face-layer constraint holding the correction settings and a reference to the source app; of
 * the members declared here, only these two are saved.
 */
using Entities.Components.LiveInput;
using Entities.Devices;
using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Face-capture corrections of a face layer.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FaceCaptureConstraint : BaseConstraint
    {
        /// <summary>
        /// Starts as a fresh default instance for each constraint, because DEFAULT builds a new one
        /// on every read.
        /// </summary>
        [JsonProperty]
        public FaceCorrectionConfiguration Configuration { get; private set; } = FaceCorrectionConfiguration.DEFAULT;

        /// <summary>The face-capture app the layer was recorded from.</summary>
        [JsonProperty]
        public DeviceSourceReference<FaceCaptureComponent> faceCaptureSource { get; set; } = new DeviceSourceReference<FaceCaptureComponent>();

        /// <summary>
        /// These flags are not saved, so debug drawing is off after loading.
        /// </summary>
        public bool DebugDraw { get; set; }
        public bool DebugDrawRegions { get; set; }
        public bool DebugDrawCollisions { get; set; }
    }
}
