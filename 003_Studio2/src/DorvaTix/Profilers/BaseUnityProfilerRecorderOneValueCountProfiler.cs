/*
 * A Unity ProfilerRecorder for the given category and stat is started at construction. Each Update
 * copies its last value into currentValue, and Dispose releases it.
 */
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    /// <summary>
    /// Reads the last value of one Unity profiler counter each update.
    /// </summary>
    public abstract class BaseUnityProfilerRecorderOneValueCountProfiler : BaseOneValueCountProfiler<long>
    {
        private ProfilerRecorder _recorder;

        protected BaseUnityProfilerRecorderOneValueCountProfiler(ProfilerCategory category, string statName)
        {
            _recorder = ProfilerRecorder.StartNew(category, statName);
        }

        public override void Update()
        {
            WriteNextSample(_recorder.LastValue);
        }

        public override void Dispose()
        {
            _recorder.Dispose();
        }
    }
}
