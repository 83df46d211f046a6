namespace DorvaTix.Profilers
{
    /// <summary>
    /// A profiler that keeps the last value it was given.
    /// </summary>
    public abstract class BaseOneValueCountProfiler<T> : IStudioProfiler<T>
    {
        public T currentValue { get; private set; }

        protected virtual void WriteNextSample(T sample)
        {
            currentValue = sample;
        }

        public abstract void Update();

        public abstract void Dispose();
    }
}
