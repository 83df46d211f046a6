/*
 * Exports sampled motion to .fbx by handing the path, the motion and the options to
 * FbxSceneWriter.Write.
 */
using Entities.Exporters;
using EntitiesExporters.FbxSdkWrapper;
using EntitiesExporters.Helper;

namespace EntitiesExporters.Exporters
{
    public class FbxClipExporter : EntitiesExporter
    {
        protected override string Extension => ".fbx";

        protected override void Write(string path, ExportedMotion motion, IExportOptions options)
        {
            FbxSceneWriter.Write(path, motion, options);
        }
    }
}
