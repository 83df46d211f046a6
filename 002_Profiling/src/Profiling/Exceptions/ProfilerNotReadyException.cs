using System;

namespace Profiling.Exceptions
{
    /// <summary>
    /// A profiler command was given before the profiler was initialized or while it cannot take it.
    /// </summary>
    public class ProfilerNotReadyException : Exception
    {
        public ProfilerNotReadyException() : base("The profiler is not ready")
        {
        }

        public ProfilerNotReadyException(string message) : base(message)
        {
        }
    }
}
