using System;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public interface ILogMessageReceiver
    {
        /// <summary>
        /// Registers a message receiver.
        /// </summary>
        /// <param name="action">Callback action, that provides messages, stacktrace and log type, when log handler is called in Unity.</param>
        /// <returns>Disposable object, for logging state management, override the Dispose() method, to gracefully remove log handler after it is no longer needed.</returns>
        IDisposable RegisterMessageReceiver(Action<string, string, LogType> action);
    }
}
