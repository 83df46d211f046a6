/*
 * Skeleton presets; only Custom lets the user set the skeleton options individually.
 */
namespace Entities.Exporters
{
    public enum ExportSkeletonPreset
    {
        [ExportOption("Default", false, "Jalvorix skeleton, names and poses as recorded")] Default,
        [ExportOption("Mixamo", true, "Jalvorix skeleton with Mixamo bone names")] Mixamo,
        [ExportOption("Custom", true, "Choose the skeleton options yourself")] Custom
    }
}
