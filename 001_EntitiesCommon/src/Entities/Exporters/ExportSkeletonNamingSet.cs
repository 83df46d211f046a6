/*
 * Bone naming sets: names as recorded, or each name with a fixed prefix.
 */
namespace Entities.Exporters
{
    public enum ExportSkeletonNamingSet
    {
        [ExportOption("Jalvorix", false, "Bone names as recorded")] Jalvorix,
        [ExportOption("Mixamo", false, "Bone names with the mixamorig: prefix")] Mixamo
    }
}
