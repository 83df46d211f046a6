/*
 * Base for enumerables that list an option enum's values, filtered for an export format fixed at
 * construction, as their ExportOption attributes. Subclasses narrow the list by overriding
 * IsAllowed. The static helpers map a value to its attribute and parse a shown name back to a
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Exporters.FBX.Enumerables
{
    /// <summary>The values of an option enum a format allows, as the panel's dropdown shows them.</summary>
    public abstract class ExportOptionEnumerable<T> : IEnumerable<ExportOptionAttribute> where T : struct, Enum
    {
        private readonly ExportFormats _format;

        protected ExportOptionEnumerable(ExportFormats format)
        {
            _format = format;
        }

        public static ExportOptionAttribute GetExportPresetInfo(T value) => ExportOptionAttributeHelper.GetExportOptionInfo(value);

        public static T GetExportPreset(string name)
        {
            // An unknown name throws rather than returning the enum's zero value, which could pass
            // unnoticed as a real choice.
            if (!ExportOptionAttributeHelper.TryGetExportOptionEnumFromName(name, out T value))
                throw new ArgumentException($"No {typeof(T).Name} named {name}", nameof(name));
            return value;
        }

        /// <summary>Whether the format can hold this value (all by default).</summary>
        protected virtual bool IsAllowed(T value, ExportFormats format) => true;

        public IEnumerator<ExportOptionAttribute> GetEnumerator() => Enum.GetValues(typeof(T)).Cast<T>()
            .Where(v => IsAllowed(v, _format)).Select(GetExportPresetInfo).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
