/*
 * Lists every skeleton pose for any format; no value is filtered.
 */
namespace Entities.Exporters.FBX.Enumerables
{
    public class ExportSkeletonPoseEnumerable : ExportOptionEnumerable<ExportSkeletonPose>
    {
        public ExportSkeletonPoseEnumerable(ExportFormats format) : base(format)
        {
        }
    }
}
