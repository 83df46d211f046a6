using System;
using System.Linq;
using Entities.Components;
using Entities.Persistence;
using Newtonsoft.Json;

namespace Entities.Animation
{
    /// <summary>A reference from a clip or layer to a component of the world; saved as the component's guid.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ComponentReference
    {
        [JsonProperty("componentGuid")]
        private Guid _componentGuid;

        private EntityComponent _component;

        public ComponentReference()
        {
        }

        public ComponentReference(EntityComponent component)
        {
            _component = component;
            _componentGuid = component?.guid ?? Guid.Empty;
        }

        public EntityComponent component => _component;

        public bool IsValid => _component?.entity != null;

        /// <summary>Finds the referenced component in a world, after the world was loaded.</summary>
        public void Resolve(World world)
        {
            if (_componentGuid == Guid.Empty)
                return;

            _component = world.entities.SelectMany(e => e.components).FirstOrDefault(c => c.guid == _componentGuid);
        }
    }
}
