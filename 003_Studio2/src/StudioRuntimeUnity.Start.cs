using System;
using System.Reactive.Disposables;
using DorvaTix.Profilers;
using TaskManagement;
using TaskManagement.Schedulers;
using UnityEngine;

/// <summary>
/// The start's part of the runtime: the application's log messages for the profilers, and the export scheduler.
/// </summary>
public partial class StudioRuntimeUnity : ILogMessageReceiver
{
    private static readonly Lazy<QueueTaskScheduler> s_exportScheduler = new Lazy<QueueTaskScheduler>(
        () => new QueueTaskScheduler(Entities.Abstractions.Helper.Logger.GetLogger<QueueTaskScheduler>()));

    /// <summary>
    /// The scheduler that runs exports one after another on its worker thread.
    /// </summary>
    public static ITaskScheduler GetExportScheduler()
    {
        return s_exportScheduler.Value;
    }

    public IDisposable RegisterMessageReceiver(Action<string, string, LogType> action)
    {
        Application.LogCallback callback = (message, stackTrace, type) => action(message, stackTrace, type);
        Application.logMessageReceivedThreaded += callback;
        return Disposable.Create(() => Application.logMessageReceivedThreaded -= callback);
    }
}
