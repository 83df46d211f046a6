/*
 * Counts the log, warning, error and exception messages seen by a log receiver between Initiate
 * and CompleteAndPost, and posts the four totals as one event. The nested container creates one
 * profiler per category on the same receiver and exposes each profiler's current value.
 * CompleteAndPost disposes the profilers, reads the totals and clears the container.
 */
using DorvaTix.Profilers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class LogCountMetric : BaseLiveProductionMetric
    {
        private static string EVENT_NAME = "logcount_event";
        private static int EVENT_VERSION = 1;

        private LogCountEventContainer logCountEventContainer;

        public LogCountMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        public void Initiate(ILogMessageReceiver logMessageReceiver)
        {
            logCountEventContainer = new LogCountEventContainer();
            logCountEventContainer.StartListening(logMessageReceiver);
        }

        /// <summary>
        /// Requires Initiate first. The profilers are disposed before their values are read, and
        /// the container is cleared so that a later Initiate builds new profilers.
        /// </summary>
        public Task CompleteAndPost()
        {
            logCountEventContainer.StopListening();

            var properties = GetBaseProperties();
            // Add throws if the base properties already contain any of these four keys.
            properties.Add("error_count", logCountEventContainer.errorCount);
            properties.Add("warning_count", logCountEventContainer.warningCount);
            properties.Add("log_count", logCountEventContainer.logCount);
            properties.Add("exception_count", logCountEventContainer.exceptionCount);

            logCountEventContainer = null;

            return PostEvent(EVENT_NAME, EVENT_VERSION, properties);
        }

        private class LogCountEventContainer
        {
            LogMessageCountProfiler logMessageCountProfiler;
            WarningMessageCountProfiler warningMessageCountProfiler;
            ErrorMessageCountProfiler errorMessageCountProfiler;
            ExceptionMessageCountProfiler exceptionMessageCountProfiler;

            /// <summary>
            /// Each count reads its profiler live, so it is valid only after StartListening has
            /// created the profilers.
            /// </summary>
            public int logCount { get { return logMessageCountProfiler.currentValue; } }
            public int warningCount { get { return warningMessageCountProfiler.currentValue; } }
            public int errorCount { get { return errorMessageCountProfiler.currentValue; } }
            public int exceptionCount { get { return exceptionMessageCountProfiler.currentValue; } }

            public void StartListening(ILogMessageReceiver logMessageReceiver)
            {
                logMessageCountProfiler = new LogMessageCountProfiler(logMessageReceiver);
                warningMessageCountProfiler = new WarningMessageCountProfiler(logMessageReceiver);
                errorMessageCountProfiler = new ErrorMessageCountProfiler(logMessageReceiver);
                exceptionMessageCountProfiler = new ExceptionMessageCountProfiler(logMessageReceiver);
            }

            public void StopListening()
            {
                logMessageCountProfiler.Dispose();
                warningMessageCountProfiler.Dispose();
                errorMessageCountProfiler.Dispose();
                exceptionMessageCountProfiler.Dispose();
            }
        }
    }
}
