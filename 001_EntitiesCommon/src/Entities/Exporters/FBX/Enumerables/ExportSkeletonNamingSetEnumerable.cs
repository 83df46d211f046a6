/*
 * Lists every naming set for any format, since IsAllowed is not overridden.
 */
namespace Entities.Exporters.FBX.Enumerables
{
    public class ExportSkeletonNamingSetEnumerable : ExportOptionEnumerable<ExportSkeletonNamingSet>
    {
        public ExportSkeletonNamingSetEnumerable(ExportFormats format) : base(format)
        {
        }
    }
}
