using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Entities.Helper
{
    /// <summary>
    /// Member listings that, unlike <see cref="Type.GetMembers(BindingFlags)"/>, include the private members of base
    /// types. A member hidden by one of the same name in a derived type is listed once, the derived one first.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>Fields and properties.</summary>
        public static IEnumerable<MemberInfo> GetAllMembers(this Type type, BindingFlags flags)
        {
            return GetAllMembersAndMethods(type, flags).Where(m => m is FieldInfo || m is PropertyInfo);
        }

        public static IEnumerable<MethodInfo> GetAllMethods(this Type type, BindingFlags flags)
        {
            return GetAllMembersAndMethods(type, flags).OfType<MethodInfo>();
        }

        /// <summary>Fields, properties and methods.</summary>
        public static IEnumerable<MemberInfo> GetAllMembersAndMethods(this Type type, BindingFlags flags)
        {
            var seen = new HashSet<string>();
            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var member in current.GetMembers(flags | BindingFlags.DeclaredOnly))
                {
                    if (!(member is FieldInfo || member is PropertyInfo || member is MethodInfo)) continue;
                    var key = member is MethodInfo method
                        ? method.Name + "(" + string.Join(",", method.GetParameters().Select(p => p.ParameterType.FullName)) + ")"
                        : member.Name;
                    if (seen.Add(key))
                    {
                        yield return member;
                    }
                }
            }
        }
    }
}
