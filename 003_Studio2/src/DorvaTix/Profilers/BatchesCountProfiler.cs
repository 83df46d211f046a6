/*
 * Reports Unity's render "Batches Count" counter, read through the base recorder on each update.
 */
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class BatchesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public BatchesCountProfiler() : base(ProfilerCategory.Render, "Batches Count")
        {
        }
    }
}
