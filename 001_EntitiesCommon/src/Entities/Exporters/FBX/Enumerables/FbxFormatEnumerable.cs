/*
 * Lists both FBX file formats, binary first, as plain enum values; FbxFileFormat carries no
 * ExportOption attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Exporters.FBX.Enumerables
{
    public class FbxFormatEnumerable : IEnumerable<FbxFileFormat>
    {
        public IEnumerator<FbxFileFormat> GetEnumerator() => Enum.GetValues(typeof(FbxFileFormat)).Cast<FbxFileFormat>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
