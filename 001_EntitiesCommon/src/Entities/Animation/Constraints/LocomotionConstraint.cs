using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Locomotion filter of a body layer: keeps feet planted; step height and snap spacing tune it.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LocomotionConstraint : BaseConstraint
    {
        public const float DefaultStepHeight = 0.05f;

        [JsonProperty]
        public float stepHeight = DefaultStepHeight;

        [JsonProperty]
        public bool snapSpacing;

        [JsonProperty]
        public bool kneePopFilter;
    }
}
