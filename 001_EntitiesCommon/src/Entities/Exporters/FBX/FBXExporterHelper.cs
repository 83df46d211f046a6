/*
 * Turns the names shown in dropdowns back into option values and maps FBX versions to header
 * numbers. Export formats are found through their ExportOption names, while FBX format and version
 * names are parsed as enum member names.
 */
using System;

namespace Entities.Exporters.FBX
{
    /// <summary>Turns the names the panel's dropdowns show back into option values.</summary>
    public static class FBXExporterHelper
    {
        public static ExportFormats GetExportFormat(string name) => GetOption<ExportFormats>(name);

        /// <summary>
        /// Enum.Parse matches member names case-sensitively here and throws on an unknown name.
        /// </summary>
        public static FbxFileFormat GetFbxFormat(string name) => Enum.Parse<FbxFileFormat>(name);

        public static FbxFileVersion GetFbxFileVersion(string name) => Enum.Parse<FbxFileVersion>(name);

        /// <summary>The FBX file header's version number, e.g. 7700 for FBX 2020.</summary>
        public static int GetFileVersionNumber(FbxFileVersion version) => version switch
        {
            FbxFileVersion.FBX202000 => 7700,
            FbxFileVersion.FBX201900 => 7700,
            FbxFileVersion.FBX201800 => 7500,
            FbxFileVersion.FBX201600 => 7400,
            _ => 7400
        };

        /// <summary>
        /// Fails the same way as ExportOptionEnumerable.GetExportPreset: an unknown name throws.
        /// </summary>
        private static T GetOption<T>(string name) where T : struct, Enum
        {
            if (!ExportOptionAttributeHelper.TryGetExportOptionEnumFromName(name, out T value))
                throw new ArgumentException($"No {typeof(T).Name} named {name}", nameof(name));
            return value;
        }
    }
}
