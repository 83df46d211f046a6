/*
 * Reads a member's value by reflection, handling fields and properties and rejecting every other
 * kind of member.
 */
using System;
using System.Reflection;

namespace Entities.Helper
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Value of a field or property of <paramref name="target"/>.
        /// </summary>
        public static object GetValue(MemberInfo member, object target)
        {
            switch (member)
            {
                case FieldInfo field:
                    return field.GetValue(target);
                case PropertyInfo property:
                    return property.GetValue(target);
                default:
                    // Methods, events and other member kinds end here; a static field or property
                    // is read with a null target.
                    throw new ArgumentException($"Member {member.Name} of {member.DeclaringType} is neither a field nor a property");
            }
        }
    }
}
