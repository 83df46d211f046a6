/*
 * Reports the Render-category "Draw Calls Count" profiler counter through the shared one-value
 * count recorder base.
 */
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class DrawCallsCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public DrawCallsCountProfiler() : base(ProfilerCategory.Render, "Draw Calls Count")
        {
        }
    }
}
