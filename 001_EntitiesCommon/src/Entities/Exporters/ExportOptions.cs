/*
 * A mutable set of export settings plus per-clip targets, behind IExportOptions. Defaults come
 * from the Default preset through ResetToDefault. CopySettings is the single place where settings
 * are copied, and it is shared by the copy constructor and the reset. The CanChoose methods tell
 * which settings apply to the current format. AreDefaultOptions compares each setting with a
 * freshly built default set.
 */
using System;
using Entities.Exporters.FBX;
using Entities.Helper;

namespace Entities.Exporters
{
    /// <summary>The user's export choices (kept in the player prefs) and, per clip, the file it is written to.</summary>
    [Serializable]
    public class ExportOptions : IExportOptions
    {
        /// <summary>
        /// 30 frames per second, used by the Default preset.
        /// </summary>
        public const double DefaultFramerate = 30d;

        public ExportOptions()
        {
            // ExportDirectory is still null here. Object initializers (as in AreDefaultOptions)
            // set it afterwards, and CopySettings never reads it.
            ResetToDefault();
        }

        internal ExportOptions(string exportDirectory)
        {
            // Every setting stays at its type default, for the presets to fill in.
            ExportDirectory = exportDirectory;
        }

        public ExportOptions(IExportOptions other)
        {
            ExportDirectory = other.ExportDirectory;
            // The per-clip values are taken as well; the same Guid array instance is assigned, not
            // a clone.
            CopySettings(other);
            FileName = other.FileName;
            ClipGuidsToExport = other.ClipGuidsToExport;
            Range = other.Range;
        }

        /// <summary>
        /// Init-only, so it can only be set at construction or in an object initializer; it starts
        /// as an empty array.
        /// </summary>
        public Guid[] ClipGuidsToExport { get; init; } = Array.Empty<Guid>();
        public string FileName { get; init; }
        public TimeRangeLong Range { get; init; }

        /// <summary>
        /// Neither copied by CopySettings nor compared by AreDefaultOptions.
        /// </summary>
        public string ExportDirectory { get; set; }
        public ExportFormats Format { get; set; }
        public ExportSkeletonPreset SkeletonPreset { get; set; }
        public ExportSkeletonTarget SkeletonTarget { get; set; }
        public ExportSkeletonNamingSet NamingSet { get; set; }
        public ExportSkeletonPose ReferencePose { get; set; }
        public ExportSkeletonPose RestPose { get; set; }
        public FbxFileFormat FbxFileFormat { get; set; }
        public FbxFileVersion FbxFileVersion { get; set; }
        public double Framerate { get; set; }
        public ExportRootNodeNaming RootNodeNaming { get; set; }

        public bool ExportBodySkeleton { get; set; }
        public bool ExportTrackers { get; set; }
        public bool ExportFace { get; set; }
        public bool ExportMesh { get; set; }
        public bool EmbedTextures { get; set; }
        public bool StartAnimationAtTimeZero { get; set; }
        public bool ExportInbetweenShapes { get; set; }
        public bool UseConstKeyReducer { get; set; }
        public bool ExportReferencePose { get; set; }
        public bool ExtractRootMotion { get; set; }
        public bool AlwaysExportMeshAsSceneRoot { get; set; }
        public bool ExportAsSeparateFiles { get; set; }
        public bool OverrideExistingFiles { get; set; }

        /// <summary>Only FBX and glTF carry more than the skeleton.</summary>
        public bool CanChooseIncludedData() => Format == ExportFormats.Fbx || Format == ExportFormats.Gltf;

        public bool CanChooseFbxOptions() => Format == ExportFormats.Fbx;

        /// <summary>
        /// Textures can only be chosen when mesh data is both possible and switched on.
        /// </summary>
        public bool CanChooseEmbedTextures() => CanChooseIncludedData() && ExportMesh;

        /// <summary>
        /// Allowed for every format except Csv.
        /// </summary>
        public bool CanChooseExtractRootMotion() => Format != ExportFormats.Csv;

        /// <summary>
        /// Always true, whatever the format.
        /// </summary>
        public bool CanChooseExportSeparateFile() => true;

        public bool AreDefaultOptions()
        {
            // Fresh defaults are built on each call. The folder and the per-clip values are not
            // compared. Example: the Unity preset gives a Framerate of 60 against 30, so the
            // result is false.
            var defaults = new ExportOptions { ExportDirectory = ExportDirectory };
            return Format == defaults.Format && SkeletonPreset == defaults.SkeletonPreset
                && SkeletonTarget == defaults.SkeletonTarget && NamingSet == defaults.NamingSet
                && ReferencePose == defaults.ReferencePose && RestPose == defaults.RestPose
                && FbxFileFormat == defaults.FbxFileFormat && FbxFileVersion == defaults.FbxFileVersion
                && Framerate == defaults.Framerate && RootNodeNaming == defaults.RootNodeNaming
                && ExportBodySkeleton == defaults.ExportBodySkeleton && ExportTrackers == defaults.ExportTrackers
                && ExportFace == defaults.ExportFace && ExportMesh == defaults.ExportMesh
                && EmbedTextures == defaults.EmbedTextures
                && StartAnimationAtTimeZero == defaults.StartAnimationAtTimeZero
                && ExportInbetweenShapes == defaults.ExportInbetweenShapes
                && UseConstKeyReducer == defaults.UseConstKeyReducer
                && ExportReferencePose == defaults.ExportReferencePose
                && ExtractRootMotion == defaults.ExtractRootMotion
                && AlwaysExportMeshAsSceneRoot == defaults.AlwaysExportMeshAsSceneRoot
                && ExportAsSeparateFiles == defaults.ExportAsSeparateFiles
                && OverrideExistingFiles == defaults.OverrideExistingFiles;
        }

        /// <summary>Back to the defaults; the folder is kept.</summary>
        public void ResetToDefault()
        {
            // CopySettings leaves the folder, FileName, clip list and Range untouched.
            CopySettings(ExportOptionPresets.GetExportOptions(ExportOptionPresets.ExportPreset.Default, ExportDirectory));
        }

        /// <summary>Body data takes the actors, tracker data the devices, mesh the characters.</summary>
        public ExposedEntityOptions ToExposedEntityOptions() => new ExposedEntityOptions
        {
            IncludeActors = ExportBodySkeleton,
            IncludeDevices = ExportTrackers,
            IncludeCharacters = ExportMesh,
            IncludeProps = ExportTrackers
        };

        /// <summary>
        /// The null guard covers a ClipGuidsToExport set to null through init.
        /// </summary>
        public override string ToString() =>
            $"FileName: {FileName}, Format: {Format}, Framerate: {Framerate}, Clips: {ClipGuidsToExport?.Length ?? 0}, " +
            $"SkeletonPreset: {SkeletonPreset}, SeparateFiles: {ExportAsSeparateFiles}, Override: {OverrideExistingFiles}";

        /// <summary>
        /// Copies the 23 settings but not the folder or the per-clip values. A new setting must be
        /// added here and in AreDefaultOptions, or resets and copies will silently drop it.
        /// </summary>
        private void CopySettings(IExportOptions other)
        {
            Format = other.Format;
            SkeletonPreset = other.SkeletonPreset;
            SkeletonTarget = other.SkeletonTarget;
            NamingSet = other.NamingSet;
            ReferencePose = other.ReferencePose;
            RestPose = other.RestPose;
            FbxFileFormat = other.FbxFileFormat;
            FbxFileVersion = other.FbxFileVersion;
            Framerate = other.Framerate;
            RootNodeNaming = other.RootNodeNaming;
            ExportBodySkeleton = other.ExportBodySkeleton;
            ExportTrackers = other.ExportTrackers;
            ExportFace = other.ExportFace;
            ExportMesh = other.ExportMesh;
            EmbedTextures = other.EmbedTextures;
            StartAnimationAtTimeZero = other.StartAnimationAtTimeZero;
            ExportInbetweenShapes = other.ExportInbetweenShapes;
            UseConstKeyReducer = other.UseConstKeyReducer;
            ExportReferencePose = other.ExportReferencePose;
            ExtractRootMotion = other.ExtractRootMotion;
            AlwaysExportMeshAsSceneRoot = other.AlwaysExportMeshAsSceneRoot;
            ExportAsSeparateFiles = other.ExportAsSeparateFiles;
            OverrideExistingFiles = other.OverrideExistingFiles;
        }
    }
}
