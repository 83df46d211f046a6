/*
 * Lists every FBX file version in declaration order as plain enum values, since FbxFileVersion
 * carries no ExportOption attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Exporters.FBX.Enumerables
{
    public class FbxFileVersionEnumerable : IEnumerable<FbxFileVersion>
    {
        public IEnumerator<FbxFileVersion> GetEnumerator() => Enum.GetValues(typeof(FbxFileVersion)).Cast<FbxFileVersion>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
