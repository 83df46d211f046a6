/*
 * Disposable profiler advanced through Update; the generic form adds a typed currentValue.
 */
using System;

namespace DorvaTix
{
    public interface IStudioProfiler : IDisposable
    {
        void Update();
    }
    
    public interface IStudioProfiler<T> : IStudioProfiler
    {
        T currentValue { get; }
    }
}
