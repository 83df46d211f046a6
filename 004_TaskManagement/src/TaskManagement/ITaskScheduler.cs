/*
 * Declares the contract for schedulers that run ITask instances and report each task's lifecycle
 * through events and optional per-task callbacks.
 */
using System;
using System.Threading;
using TaskManagement.Schedulers;

namespace TaskManagement {

    /// <summary>
    /// Scheduler-level handlers get the scheduler, the task's numeric id and the same task,
    /// progressor and cancellation source passed to ScheduleTask.
    /// </summary>
    public delegate void TaskContextEventHandler(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource);
    public delegate void TaskExceptionContextEventHandler(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource, Exception exception);

    public interface ITaskScheduler : IDisposable {
        event TaskContextEventHandler onTaskScheduled;
        event TaskContextEventHandler onTaskInitiated;
        event TaskContextEventHandler onTaskCompleted;
        event TaskContextEventHandler onTaskCancelled;
        event TaskExceptionContextEventHandler onTaskFailed;

        int Count { get; }
        bool IsProcessing { get; }

        /// <summary>
        /// Only task and cancellationTokenSource are required; the progressor and the four per-task
        /// callbacks may be null.
        /// </summary>
        void ScheduleTask(ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource, Action onTaskInitiated = null, Action onTaskCompleted = null, Action onTaskCancelled = null, Action<Exception> onTaskFailed = null);
        void Pause();
        void Resume();
        void ClearScheduledTasks();
    }
}
