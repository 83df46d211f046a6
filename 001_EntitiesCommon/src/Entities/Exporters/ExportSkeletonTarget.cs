/*
 * Skeleton targets an export can write to; the enum has one value.
 */
namespace Entities.Exporters
{
    public enum ExportSkeletonTarget
    {
        [ExportOption("Newton", false, "The Jalvorix Newton skeleton")] Newton
    }
}
