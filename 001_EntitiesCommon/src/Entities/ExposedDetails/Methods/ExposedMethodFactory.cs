using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Entities.Components;

namespace Entities.ExposedDetails.Methods
{
    /// <summary>
    /// Finds the methods of a component that the details panel offers as actions: the public instance methods the
    /// component's own class declares that take no arguments and return nothing (ActorProfileComponent.ApplyProfileToSkeleton,
    /// NewtonComponent.Calibrate, …), each bound to the component.
    /// </summary>
    public static class ExposedMethodFactory
    {
        public static IEnumerable<Action> GetMethods(EntityComponent component)
        {
            return component.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(m => !m.IsSpecialName && m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                .Select(m => (Action)Delegate.CreateDelegate(typeof(Action), component, m));
        }
    }
}
