/*
 * Counts application log messages of type Exception by overriding the message type that its
 * log-counting base uses.
 */
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class ExceptionMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Exception;

        public ExceptionMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
