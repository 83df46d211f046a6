using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>A filter on a layer's motion that can be switched on and off.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseConstraint
    {
        [JsonProperty]
        public bool enabled = true;
    }
}
