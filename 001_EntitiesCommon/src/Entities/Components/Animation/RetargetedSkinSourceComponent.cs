using Entities.Animation;
using Newtonsoft.Json;

namespace Entities.Components.Animation
{
    /// <summary>On an actor retargeted to a character: the character whose skin the actor's motion drives.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RetargetedSkinSourceComponent : EntityComponent
    {
        [JsonProperty]
        public ComponentReference target = new ComponentReference();
    }
}
