/*
 * File formats offered for export; Csv and Gltf are flagged advanced.
 */
namespace Entities.Exporters
{
    public enum ExportFormats
    {
        [ExportOption("Fbx")] Fbx,
        [ExportOption("Bvh")] Bvh,
        [ExportOption("Csv", true)] Csv,
        [ExportOption("Gltf", true)] Gltf
    }
}
