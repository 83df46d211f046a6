using System;

namespace Entities.ExposedDetails.DetailContainers
{
    /// <summary>A reference from a component to an entity (such as the bone a humanoid bone is mapped to).</summary>
    public class ExposedEntityReference : BaseExposedDetail
    {
        private readonly Func<Entity> _get;
        private readonly Action<Entity> _set;

        public ExposedEntityReference(string friendlyName, string path, Func<Entity> get, Action<Entity> set) : base(friendlyName, path)
        {
            _get = get;
            _set = set;
        }

        public override Type valueType => typeof(Entity);

        public override bool IsReadOnly => _set == null;

        public Entity entity => _get();

        public override object GetValue() => _get();

        public override void SetValue(object value) => _set((Entity)value);
    }
}
