/*
 * Lists the ExportOption attribute of each value of an enum type given at run time, in declaration
 * order. Enum.GetValues throws if the stored type is not an enum, and the values are read again on
 * every enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Exporters
{
    /// <summary>The [ExportOption] infos of every value of an option enum, in declaration order.</summary>
    public class ExportOptionsEnumerable : IEnumerable<ExportOptionAttribute>
    {
        private readonly Type _enumType;

        public ExportOptionsEnumerable(Type enumType)
        {
            _enumType = enumType;
        }

        public IEnumerator<ExportOptionAttribute> GetEnumerator() =>
            Enum.GetValues(_enumType).Cast<Enum>().Select(ExportOptionAttributeHelper.GetExportOptionInfo).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
