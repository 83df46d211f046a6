using Entities.Components;

namespace Entities.Animation
{
    /// <summary>A component reference whose component is of a known kind.</summary>
    public class ComponentReference<T> : ComponentReference where T : EntityComponent
    {
        public ComponentReference()
        {
        }

        public ComponentReference(T component) : base(component)
        {
        }

        public new T component => base.component as T;
    }
}
