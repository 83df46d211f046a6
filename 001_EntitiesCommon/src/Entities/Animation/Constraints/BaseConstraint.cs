using System.Collections.Generic;
using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>A filter on a layer's motion that can be switched on and off.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseConstraint
    {
        [JsonProperty]
        public bool enabled = true;

        /// <summary>The filters a newly recorded layer of a role starts with.</summary>
        public static List<BaseConstraint> CreateDefaults(LayerRole role) => role switch
        {
            LayerRole.Suit => new List<BaseConstraint>
            {
                new SmartsuitProConstraint(),
                new LocomotionConstraint { enabled = false },
                new TreadmillConstraint { enabled = false },
                new ToeBendConstraint { enabled = false }
            },
            LayerRole.GloveL or LayerRole.GloveR => new List<BaseConstraint> { new SmartglovesConstraint() },
            LayerRole.FaceCapture => new List<BaseConstraint> { new FaceCaptureConstraint() },
            _ => new List<BaseConstraint>()
        };
    }
}
