using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Entities.Components
{
    /// <summary>A part of an entity. Its setters report changed values to the world so that watches can fire.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class EntityComponent
    {
        [JsonProperty("guid")]
        private Guid _guid = Guid.NewGuid();

        public Guid guid => _guid;

        public Entity entity { get; internal set; }

        public virtual string Name => GetType().Name.Replace("Component", string.Empty);

        public virtual string FriendlyName => Name;

        /// <summary>Another component of the same entity, as Unity's Component.GetComponent.</summary>
        public T GetComponent<T>() where T : class => entity?.GetComponent<T>();

        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            entity?.world?.NotifyComponentPropertyChanged(this, propertyName, value);
        }

        protected void NotifyChanged(string propertyName, object value)
        {
            entity?.world?.NotifyComponentPropertyChanged(this, propertyName, value);
        }
    }
}
