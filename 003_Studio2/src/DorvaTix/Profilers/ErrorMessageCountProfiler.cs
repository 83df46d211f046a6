/*
 * Counts application log messages of type Error by overriding the message type that its
 * log-counting base uses.
 */
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class ErrorMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Error;

        public ErrorMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
