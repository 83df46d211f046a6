/*
 * Describes one export: the clips, file name and time range, plus the changeable choices of
 * directory, format, skeleton, FBX encoding, frame rate and included data. The CanChoose methods
 * tell which settings apply for the current values, and ExportOptionsHelper builds its rules on
 * them. ToExposedEntityOptions gives the filter FilterExportTargets uses to pick which clip
 * targets are written.
 */
using System;
using Entities.Exporters.FBX;
using Entities.Helper;

namespace Entities.Exporters
{
    /// <summary>What one export writes: the clips, where, in which format and with which options.</summary>
    public interface IExportOptions
    {
        /// <summary>
        /// Only these three members have no setter.
        /// </summary>
        Guid[] ClipGuidsToExport { get; }
        string FileName { get; }
        TimeRangeLong Range { get; }

        string ExportDirectory { get; set; }
        ExportFormats Format { get; set; }
        ExportSkeletonPreset SkeletonPreset { get; set; }
        ExportSkeletonTarget SkeletonTarget { get; set; }
        ExportSkeletonNamingSet NamingSet { get; set; }
        ExportSkeletonPose ReferencePose { get; set; }
        ExportSkeletonPose RestPose { get; set; }
        FbxFileFormat FbxFileFormat { get; set; }
        FbxFileVersion FbxFileVersion { get; set; }
        double Framerate { get; set; }
        ExportRootNodeNaming RootNodeNaming { get; set; }

        /// <summary>
        /// Inclusion flags; ExportMesh counts only while CanChooseIncludedData is true, as
        /// ExportOptionsHelper.WillExportMesh shows.
        /// </summary>
        bool ExportBodySkeleton { get; set; }
        bool ExportTrackers { get; set; }
        bool ExportFace { get; set; }
        bool ExportMesh { get; set; }
        bool EmbedTextures { get; set; }
        bool StartAnimationAtTimeZero { get; set; }
        bool ExportInbetweenShapes { get; set; }
        bool UseConstKeyReducer { get; set; }
        bool ExportReferencePose { get; set; }
        bool ExtractRootMotion { get; set; }
        bool AlwaysExportMeshAsSceneRoot { get; set; }
        bool ExportAsSeparateFiles { get; set; }
        bool OverrideExistingFiles { get; set; }

        bool CanChooseIncludedData();
        bool CanChooseFbxOptions();
        bool CanChooseEmbedTextures();
        bool CanChooseExtractRootMotion();
        bool CanChooseExportSeparateFile();
        bool AreDefaultOptions();
        void ResetToDefault();
        ExposedEntityOptions ToExposedEntityOptions();
    }
}
