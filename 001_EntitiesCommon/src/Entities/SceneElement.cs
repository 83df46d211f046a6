/*
 * Gives each scene element a JSON-saved guid and name; each new instance gets a fresh guid, which
 * loading overwrites with the saved one.
 */
using System;
using Newtonsoft.Json;

namespace Entities
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SceneElement : ISceneElement
    {
        [JsonProperty("guid")]
        private Guid _guid = Guid.NewGuid();

        [JsonProperty("name")]
        private string _name;

        public Guid guid => _guid;

        public string name
        {
            get => _name;
            protected set => _name = value;
        }
    }
}
