using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.DependencyInjection
{
    /// <summary>
    /// Fills fields marked with an <see cref="IInjectAttribute"/> (such as <see cref="StudioInjectAttribute"/>) from
    /// the services registered under their keys.
    /// </summary>
    public static class DependencySolver
    {
        private const BindingFlags FIELD_FLAGS =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly ILogger s_logger = Logger.GetLogger();
        private static readonly Dictionary<object, object> s_services = new Dictionary<object, object>();

        /// <summary>
        /// Makes <paramref name="service"/> the value injected for <paramref name="key"/>; null removes it.
        /// </summary>
        public static void Register(object key, object service)
        {
            lock (s_services)
            {
                if (service == null)
                {
                    s_services.Remove(key);
                }
                else
                {
                    s_services[key] = service;
                }
            }
        }

        public static void Solve(object target) => Solve(target, true);

        /// <summary>
        /// Fills every injectable field of <paramref name="target"/>, base classes' private ones included.
        /// </summary>
        /// <param name="overrideAssignedValues">When false, fields that already hold a value (set in a scene or by a
        /// caller) keep it.</param>
        public static void Solve(object target, bool overrideAssignedValues)
        {
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(FIELD_FLAGS))
                {
                    var attribute = field.GetCustomAttributes(true).OfType<IInjectAttribute>().FirstOrDefault();
                    if (attribute == null) continue;
                    if (!overrideAssignedValues && field.GetValue(target) != null) continue;

                    Solve(target, field, attribute.KeyObject);
                }
            }
        }

        /// <summary>
        /// Fills one field of <paramref name="target"/> with the service registered under <paramref name="key"/>.
        /// </summary>
        public static void Solve(object target, FieldInfo field, object key)
        {
            object service;
            lock (s_services)
            {
                s_services.TryGetValue(key, out service);
            }

            if (service == null)
            {
                s_logger.Warning("No service registered for {Key}, needed by {Field} of {Type}", key, field.Name, target.GetType().Name);
                return;
            }
            if (!field.FieldType.IsInstanceOfType(service))
            {
                s_logger.Error("Service {Service} registered for {Key} is not a {FieldType}, needed by {Field} of {Type}",
                    service.GetType().Name, key, field.FieldType.Name, field.Name, target.GetType().Name);
                return;
            }

            field.SetValue(target, service);
        }
    }
}
