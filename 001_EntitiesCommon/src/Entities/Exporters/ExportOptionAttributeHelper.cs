/*
 * Reads [ExportOption] metadata off enum values by reflection, and maps a display name back to its
 * value by a linear scan of the enum.
 */
using System;
using System.Reflection;

namespace Entities.Exporters
{
    public static class ExportOptionAttributeHelper
    {
        /// <summary>The value's [ExportOption], or one named after the value when it has none.</summary>
        public static ExportOptionAttribute GetExportOptionInfo(Enum value)
        {
            // A combined or undefined value has no matching field, so the fallback named from
            // ToString is returned.
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<ExportOptionAttribute>() ?? new ExportOptionAttribute(value.ToString());
        }

        public static bool TryGetExportOptionEnumFromName<T>(string name, out T result) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                // The first match in Enum.GetValues order wins; a name that matches nothing leaves
                // default and returns false.
                if (GetExportOptionInfo(value).Name == name)
                {
                    result = value;
                    return true;
                }
            }
            result = default;
            return false;
        }
    }
}
