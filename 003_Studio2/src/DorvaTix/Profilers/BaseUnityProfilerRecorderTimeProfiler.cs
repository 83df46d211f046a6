/*
 * Records a Unity profiler stat with a sample buffer of sampleSize entries; currentValue is the
 * recorder's last value. Each Update rebuilds average, minimum and maximum from the samples the
 * recorder holds at that moment.
 */
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    /// <summary>
    /// Reads the samples of one Unity profiler timing marker each update.
    /// </summary>
    public abstract class BaseUnityProfilerRecorderTimeProfiler : BaseTimeProfiler
    {
        private ProfilerRecorder _recorder;

        public override double currentValue => _recorder.LastValue;

        protected BaseUnityProfilerRecorderTimeProfiler(string category, string statName, int sampleSize)
            : this(new ProfilerCategory(category), statName, sampleSize)
        {
        }

        protected BaseUnityProfilerRecorderTimeProfiler(ProfilerCategory category, string statName, int sampleSize)
            : base(sampleSize)
        {
            _recorder = ProfilerRecorder.StartNew(category, statName, sampleSize);
        }

        public override void Update()
        {
            // A fresh SampleStatistics per update means results cover only the samples now
            // buffered. The field is replaced only after every sample has been added.
            var samples = new SampleStatistics();
            for (int i = 0; i < _recorder.Count; i++)
            {
                samples.Update(_recorder.GetSample(i).Value);
            }

            statistics = samples;
        }

        public override void Dispose()
        {
            _recorder.Dispose();
        }
    }
}
