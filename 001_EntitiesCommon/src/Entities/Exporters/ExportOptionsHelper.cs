using Entities.Animation.ClipPlayer;
using Entities.Helper;

namespace Entities.Exporters
{
    public static class ExportOptionsHelper
    {
        public static bool CanCustomizeSkeletonOptions(IExportOptions options) =>
            options.SkeletonPreset == ExportSkeletonPreset.Custom;

        /// <summary>The body is written on another skeleton than the recorded Newton one.</summary>
        public static bool WillRetargetNewtonSkeleton(IExportOptions options) =>
            options.ExportBodySkeleton && options.SkeletonTarget != ExportSkeletonTarget.Newton;

        public static bool WillExportMesh(IExportOptions options) => options.CanChooseIncludedData() && options.ExportMesh;

        public static bool CanSetCustomRootNodeName(IExportOptions options) =>
            options.Format == ExportFormats.Fbx && options.ExportBodySkeleton;

        /// <summary>The time range an export of the clip covers: its play range.</summary>
        public static TimeRangeLong GetTimeRangeLong(IClipPlayer clip) => clip.GetPlayRange();

        /// <summary>The bone name the file carries for a recorded bone: the preset's naming set, or the chosen one for Custom.</summary>
        public static string GetExportedBoneName(IExportOptions options, string boneName)
        {
            var namingSet = options.SkeletonPreset switch
            {
                ExportSkeletonPreset.Mixamo => ExportSkeletonNamingSet.Mixamo,
                ExportSkeletonPreset.Custom => options.NamingSet,
                _ => ExportSkeletonNamingSet.Jalvorix
            };
            return namingSet == ExportSkeletonNamingSet.Mixamo ? "mixamorig:" + boneName : boneName;
        }
    }
}
