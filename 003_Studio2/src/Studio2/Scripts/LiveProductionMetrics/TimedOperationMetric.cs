/*
 * Times one operation from Initiate to whichever comes first of Succeeded, Failed or application
 * exit, and posts that outcome once with the elapsed time. All three paths go through TryFinalize,
 * which lets only the first caller through. Later calls get a completed task and post nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>
    /// A device operation timed from its start to its success or failure, posted once; quitting the application while
    /// it runs posts it cancelled.
    /// </summary>
    public abstract class TimedOperationMetric : BaseOperationLiveProductionMetric
    {
        private readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// 0 until an outcome is claimed, then 1. It is an int so that Interlocked can swap it
        /// atomically.
        /// </summary>
        private int _hasEventBeenPosted;

        protected TimedOperationMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        protected abstract string eventName { get; }

        protected abstract int eventVersion { get; }

        public void Initiate()
        {
            _stopWatch.Start();
            StudioRuntimeUnity.onApplicationExit += StudioRuntimeUnity_onApplicationExit;
        }

        public Task Succeeded()
        {
            return TryFinalize(out var eventProps) ? PostSuccess(eventName, eventVersion, eventProps) : Task.CompletedTask;
        }

        public Task Failed(Exception exception)
        {
            return TryFinalize(out var eventProps) ? PostFailure(eventName, eventVersion, exception, eventProps) : Task.CompletedTask;
        }

        private Task StudioRuntimeUnity_onApplicationExit(object sender, EventArgs e)
        {
            return TryFinalize(out var eventProps)
                ? PostCancelled(eventName, eventVersion, OperationCancelledReason.UserClosedApplication, eventProps)
                : Task.CompletedTask;
        }

        private bool TryFinalize(out Dictionary<string, object> eventProps)
        {
            eventProps = null;
            // The atomic swap lets exactly one of several concurrent finishing calls win.
            if (Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1)
                return false;

            // Once finished, the metric no longer listens for application exit.
            StudioRuntimeUnity.onApplicationExit -= StudioRuntimeUnity_onApplicationExit;
            _stopWatch.Stop();
            eventProps = new Dictionary<string, object> { { "time_ms", _stopWatch.Elapsed.TotalMilliseconds } };
            return true;
        }
    }
}
