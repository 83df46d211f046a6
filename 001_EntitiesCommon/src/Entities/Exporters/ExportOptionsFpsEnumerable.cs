/*
 * Offers a fixed list of nine frame rates as ExportOption entries. Each entry is named by its
 * number, formatted for the current culture.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Entities.Exporters
{
    /// <summary>The frame rates an export can be sampled at.</summary>
    public class ExportOptionsFpsEnumerable : IEnumerable<ExportOptionAttribute>
    {
        private static readonly double[] s_framerates = { 24, 25, 30, 48, 50, 60, 90, 100, 120 };

        /// <summary>
        /// Every rate is whole, so a name holds just the digits: for example, 24 becomes "24".
        /// </summary>
        public IEnumerator<ExportOptionAttribute> GetEnumerator() => s_framerates
            .Select(f => new ExportOptionAttribute(f.ToString(CultureInfo.CurrentCulture))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
