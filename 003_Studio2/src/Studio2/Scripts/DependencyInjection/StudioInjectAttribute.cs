using System;

namespace Studio2.Scripts.DependencyInjection
{
    /// <summary>
    /// Marks a field (readonly ones too) that <see cref="DependencySolver"/> fills with the service registered under the key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StudioInjectAttribute : Attribute, IInjectAttribute
    {
        public StudioInjectionKey Key { get; }

        public object KeyObject => Key;

        public StudioInjectAttribute(StudioInjectionKey key)
        {
            Key = key;
        }
    }
}
