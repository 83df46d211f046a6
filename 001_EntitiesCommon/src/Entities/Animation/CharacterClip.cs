using Newtonsoft.Json;

namespace Entities.Animation
{
    /// <summary>A clip that animates a character directly (imported or from the motion library).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CharacterClip : AnimationClip
    {
        public CharacterClip() : this("Clip")
        {
        }

        public CharacterClip(string name) : base(name)
        {
        }
    }
}
