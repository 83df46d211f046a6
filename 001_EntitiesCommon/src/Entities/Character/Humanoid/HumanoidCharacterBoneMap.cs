using System.Collections.Generic;
using EntityTypes.Animation;
using Newtonsoft.Json;

namespace Entities.Character.Humanoid
{
    /// <summary>A named humanoid mapping: the bone name of a character's skeleton for each humanoid bone.</summary>
    public class HumanoidCharacterBoneMap
    {
        public HumanoidCharacterBoneMap(string name, Dictionary<HumanBodyBone, string> boneNames)
        {
            this.name = name;
            this.boneNames = boneNames;
        }

        [JsonProperty]
        public string name { get; }

        [JsonProperty]
        public Dictionary<HumanBodyBone, string> boneNames { get; }
    }
}
