/*
 * Skeleton poses an export can use; the enum has one value.
 */
namespace Entities.Exporters
{
    public enum ExportSkeletonPose
    {
        [ExportOption("T-pose", false, "Arms straight out")] TPose
    }
}
