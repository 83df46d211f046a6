namespace DorvaTix.Profilers
{
    /// <summary>
    /// A time profiler (nanoseconds) keeping average, minimum and maximum over its last samples.
    /// </summary>
    public abstract class BaseTimeProfiler : IStudioProfiler<double>
    {
        protected SampleStatistics statistics = new SampleStatistics();

        public int sampleCapacity { get; }

        public abstract double currentValue { get; }

        protected BaseTimeProfiler(int sampleCapacity)
        {
            this.sampleCapacity = sampleCapacity;
        }

        public double GetAverageInSamples() => statistics.Average;

        public long GetMinInSamples() => statistics.Min;

        public long GetMaxInSamples() => statistics.Max;

        public abstract void Update();

        public abstract void Dispose();
    }
}
