using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Face-capture corrections of a face layer.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FaceCaptureConstraint : BaseConstraint
    {
        [JsonProperty]
        public FaceCorrectionConfiguration Configuration { get; private set; } = FaceCorrectionConfiguration.DEFAULT;

        public bool DebugDraw { get; set; }
        public bool DebugDrawRegions { get; set; }
        public bool DebugDrawCollisions { get; set; }
    }
}
