/*
 * Lists every skeleton target for any format; nothing overrides IsAllowed here.
 */
namespace Entities.Exporters.FBX.Enumerables
{
    public class ExportSkeletonTargetEnumerable : ExportOptionEnumerable<ExportSkeletonTarget>
    {
        public ExportSkeletonTargetEnumerable(ExportFormats format) : base(format)
        {
        }
    }
}
