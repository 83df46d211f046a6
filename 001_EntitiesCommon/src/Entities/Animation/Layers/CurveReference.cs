using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>A named shortcut to one curve of a layer (such as "Left Foot").</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CurveReference
    {
        [JsonConstructor]
        public CurveReference(string label, string animatableKey, string curvePath)
        {
            Label = label;
            AnimatableKey = animatableKey;
            CurvePath = curvePath;
        }

        [JsonProperty] public string Label { get; }
        [JsonProperty] public string AnimatableKey { get; }
        [JsonProperty] public string CurvePath { get; }
    }
}
