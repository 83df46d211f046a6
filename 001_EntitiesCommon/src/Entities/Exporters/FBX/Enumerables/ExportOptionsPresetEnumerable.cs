namespace Entities.Exporters.FBX.Enumerables
{
    public class ExportOptionsPresetEnumerable : ExportOptionEnumerable<ExportSkeletonPreset>
    {
        public ExportOptionsPresetEnumerable(ExportFormats format) : base(format)
        {
        }

        /// <summary>CSV holds no skeleton, so it has only the default.</summary>
        protected override bool IsAllowed(ExportSkeletonPreset value, ExportFormats format) =>
            format != ExportFormats.Csv || value == ExportSkeletonPreset.Default;
    }
}
