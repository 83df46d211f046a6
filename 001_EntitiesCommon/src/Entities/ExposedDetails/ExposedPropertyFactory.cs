/*
 * Builds the exposed details of a component or live action for a details panel. A humanoid
 * component first gets one entity reference per human body bone, read and written through the
 * component's bone accessors. Then each public, non-indexed, readable instance property of a shown
 * type becomes an ExposedProperty. Each detail's path is the owner's guid, or Guid.Empty for any
 * other target, joined by a slash to the bone or property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.NodeDetails;
using Entities.ExposedDetails.RootContainers;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes.Animation;

namespace Entities.ExposedDetails
{
    /// <summary>
    /// Builds the details a panel shows for a component or live action: its public properties of plain value types,
    /// and for a humanoid one entity reference per humanoid bone.
    /// </summary>
    public static class ExposedPropertyFactory
    {
        /// <summary>
        /// Only these types, plus any enum, become properties; a property of any other type is
        /// skipped.
        /// </summary>
        private static readonly Type[] s_shownTypes =
            { typeof(bool), typeof(int), typeof(float), typeof(double), typeof(string), typeof(Vector3), typeof(Quaternion) };

        public static ExposedComponent GetProperties(object target, World world)
        {
            var ownerId = target switch
            {
                EntityComponent component => component.guid,
                BaseLiveAction action => action.guid,
                _ => Guid.Empty
            };

            var details = new List<BaseExposedDetail>();
            if (target is HumanoidComponent humanoid)
            {
                // Each iteration has its own bone variable, so each getter and setter lambda binds
                // its own bone.
                foreach (HumanBodyBone bone in Enum.GetValues(typeof(HumanBodyBone)))
                {
                    details.Add(new ExposedEntityReference(
                        StringUtils.ConvertEnumNameToDisplayName(bone.ToString()),
                        $"{ownerId}/{bone}",
                        () => humanoid.GetBoneEntity(bone),
                        entity => humanoid.SetBoneEntity(bone, entity)));
                }
            }

            // For components, properties declared by EntityComponent itself are skipped. For other
            // targets object declares no public instance properties, so nothing is dropped.
            var stopAt = target is EntityComponent ? typeof(EntityComponent) : typeof(object);
            foreach (var property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                         .Where(p => p.DeclaringType != stopAt && p.GetIndexParameters().Length == 0 && p.GetMethod != null)
                         .Where(p => p.PropertyType.IsEnum || s_shownTypes.Contains(p.PropertyType)))
            {
                details.Add(new ExposedProperty(target, property, StringUtils.ConvertEnumNameToDisplayName(property.Name), $"{ownerId}/{property.Name}"));
            }

            return new ExposedComponent(target, details);
        }
    }
}
