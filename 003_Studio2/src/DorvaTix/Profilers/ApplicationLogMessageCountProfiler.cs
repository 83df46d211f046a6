/*
 * Counts log messages of the type a subclass names. Each matching callback from the
 * ILogMessageReceiver raises the running total, which becomes currentValue. Update has nothing to
 * do, and Dispose ends the registration.
 */
using System;
using System.Threading;
using UnityEngine;

namespace DorvaTix.Profilers
{
    /// <summary>
    /// Counts the application's log messages of one type, from its creation until it is disposed.
    /// </summary>
    public abstract class ApplicationLogMessageCountProfiler : BaseOneValueCountProfiler<int>
    {
        private readonly IDisposable _registration;
        private int _count;

        protected abstract LogType messageType { get; }

        protected ApplicationLogMessageCountProfiler(ILogMessageReceiver logMessageReceiver)
        {
            _registration = logMessageReceiver.RegisterMessageReceiver(OnMessageReceived);
        }

        private void OnMessageReceived(string message, string stackTrace, LogType type)
        {
            if (type == messageType)
            {
                // Interlocked keeps the count exact if callbacks come concurrently. The sample is
                // the new total, so the third matching message writes 3.
                WriteNextSample(Interlocked.Increment(ref _count));
            }
        }

        public override void Update()
        {
        }

        public override void Dispose()
        {
            _registration.Dispose();
        }
    }
}
