/*
 * Pairs a string key with a reference to an animatable component. Both are set once in the
 * constructor, which Json.NET also uses to rebuild it because the properties have no setters.
 */
using Entities.Components.Animation;
using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>An animatable entity a layer's curves are keyed to ("&lt;key&gt;|&lt;bone&gt;/&lt;property&gt;").</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimatableTarget
    {
        [JsonConstructor]
        public AnimatableTarget(string key, ComponentReference<AnimatableComponent> target)
        {
            this.key = key;
            this.target = target;
        }

        [JsonProperty]
        public string key { get; }

        [JsonProperty]
        public ComponentReference<AnimatableComponent> target { get; }
    }
}
