/*
 * Wraps one reflected property and its owner so a panel can read and write it through
 * BaseExposedDetail.
 */
using System;
using System.Reflection;

namespace Entities.ExposedDetails.NodeDetails
{
    /// <summary>A public property of a component or action.</summary>
    public class ExposedProperty : BaseExposedDetail
    {
        private readonly object _owner;
        private readonly PropertyInfo _property;

        public ExposedProperty(object owner, PropertyInfo property, string friendlyName, string path) : base(friendlyName, path)
        {
            _owner = owner;
            _property = property;
        }

        public override Type valueType => _property.PropertyType;

        /// <summary>
        /// A missing or non-public setter makes the property read-only. SetValue then throws
        /// instead of calling the setter.
        /// </summary>
        public override bool IsReadOnly => _property.SetMethod?.IsPublic != true;

        public override object GetValue() => _property.GetValue(_owner);

        public override void SetValue(object value)
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"{FriendlyName} cannot be changed");

            // A value of the wrong type makes reflection throw ArgumentException.
            _property.SetValue(_owner, value);
        }
    }
}
