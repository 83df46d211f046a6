/*
 * Builds an ExportOptions from one shared base (binary FBX, T-pose reference and rest, default
 * framerate, all data included, separate files), then applies a few overrides per preset.
 * ExportOptions.ResetToDefault copies the Default preset, so this base is also the application's
 * default setting set. Settings not named in the initializer, such as ExportInbetweenShapes,
 * UseConstKeyReducer and OverrideExistingFiles, stay false.
 */
using System.ComponentModel;
using Entities.Exporters.FBX;

namespace Entities.Exporters
{
    /// <summary>Ready-made option sets for the usual target programs.</summary>
    public static class ExportOptionPresets
    {
        public enum ExportPreset
        {
            [Description("Default")] Default,
            [Description("Unity")] Unity,
            [Description("Unreal Engine")] Unreal,
            [Description("Blender")] Blender
        }

        public static IExportOptions GetExportOptions(ExportPreset preset, string exportDirectory)
        {
            // The internal constructor only stores the folder. The public constructor calls
            // ResetToDefault, which calls this method, so using it here would recurse without end.
            var options = new ExportOptions(exportDirectory)
            {
                Format = ExportFormats.Fbx,
                SkeletonPreset = ExportSkeletonPreset.Default,
                SkeletonTarget = ExportSkeletonTarget.Newton,
                NamingSet = ExportSkeletonNamingSet.Jalvorix,
                ReferencePose = ExportSkeletonPose.TPose,
                RestPose = ExportSkeletonPose.TPose,
                FbxFileFormat = FbxFileFormat.Binary,
                FbxFileVersion = FbxFileVersion.FBX202000,
                Framerate = ExportOptions.DefaultFramerate,
                RootNodeNaming = ExportRootNodeNaming.ActorName,
                ExportBodySkeleton = true,
                ExportTrackers = true,
                ExportFace = true,
                ExportMesh = true,
                EmbedTextures = true,
                StartAnimationAtTimeZero = true,
                ExportReferencePose = true,
                ExportAsSeparateFiles = true
            };

            // Default has no case and keeps the base. Unity and Unreal raise the framerate to 60,
            // Unreal also extracts root motion, and Blender gets ASCII FBX with textures not
            // embedded.
            switch (preset)
            {
                case ExportPreset.Unity:
                    options.Framerate = 60;
                    break;
                case ExportPreset.Unreal:
                    options.Framerate = 60;
                    options.ExtractRootMotion = true;
                    break;
                case ExportPreset.Blender:
                    options.FbxFileFormat = FbxFileFormat.Ascii;
                    options.EmbedTextures = false;
                    break;
            }
            return options;
        }
    }
}
