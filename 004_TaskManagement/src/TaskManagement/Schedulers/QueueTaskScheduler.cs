/*
 * Runs scheduled tasks one at a time, in scheduling order, on a single background thread.
 * ScheduleTask takes a pooled TaskQueueItem, fills it, enqueues it under queueLock and sets
 * awakeSignal. The worker loop waits up to 500 ms on that signal or the shutdown token, then
 * drains the queue while running and not paused, reporting each task as initiated and then
 * completed, cancelled or failed through per-task callbacks and scheduler events. After its
 * outcome each item goes back to the pool, which clears it. Dispose cancels the worker token,
 * which also cancels the running task's source; the worker then cancels whatever is still queued
 * and sets WorkerThreadShutdownSignal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.ObjectPool;
using Serilog;

namespace TaskManagement.Schedulers {
    public sealed class QueueTaskScheduler : ITaskScheduler {
        public event TaskContextEventHandler onTaskScheduled;
        public event TaskContextEventHandler onTaskInitiated;
        public event TaskContextEventHandler onTaskCompleted;
        public event TaskContextEventHandler onTaskCancelled;
        public event TaskExceptionContextEventHandler onTaskFailed;

        /// <summary>
        /// The worker sets this after a pass in which it finds the queue empty, and Enqueue resets
        /// it, so callers can wait for the queue to drain.
        /// </summary>
        public ManualResetEvent EmptySchedulerSignal { get; private set; } = new ManualResetEvent(false);
        /// <summary>
        /// Set once, as the worker thread's last step, so Dispose callers can wait for shutdown to
        /// finish.
        /// </summary>
        public ManualResetEvent WorkerThreadShutdownSignal { get; private set; } = new ManualResetEvent(false);

        /// <summary>
        /// Guards every queue change: Enqueue, TryDequeue and ClearScheduledTasks.
        /// </summary>
        private readonly object queueLock = new object();

        private ObjectPool<TaskQueueItem> instancePool;
        private Queue<TaskQueueItem> queue;
        /// <summary>
        /// Cancelled only by Dispose; its token ends the worker loop and, through the registration
        /// in the constructor, cancels the active item's source.
        /// </summary>
        private CancellationTokenSource workerThreadCancellationSource;

        private bool isRunning = false;
        private bool isPaused = false;

        /// <summary>
        /// ScheduleTask and Resume set this, while Pause and the worker after each wait reset it.
        /// </summary>
        private ManualResetEventSlim awakeSignal = new ManualResetEventSlim(false);

        private Thread workerThread = null;

        /// <summary>
        /// Holds 1 while the worker owns a dequeued item and 0 otherwise, so Count includes the
        /// running task: 3 queued plus 1 running gives 4.
        /// </summary>
        private int isThreadActivelyProcessingTask = 0;

        /// <summary>
        /// Starts at 1, so the first scheduled task has id 1; pooled items are reset to 0.
        /// </summary>
        private uint nextTaskId = 1;
        /// <summary>
        /// Set in TryDequeue and cleared by each outcome method; CancelActiveItem reads it.
        /// </summary>
        private TaskQueueItem activeItem;

        private ILogger logger;

        public int Count => queue.Count + isThreadActivelyProcessingTask;
        public bool IsProcessing => isRunning && !isPaused;

        /// <summary>
        /// With initialCapacity above 0 the pool keeps at most that many items and is prefilled
        /// with that many, so early ScheduleTask calls reuse them; with 0 the pool uses its default
        /// size.
        /// </summary>
        public QueueTaskScheduler(ILogger logger, bool startPaused = false, int initialCapacity = 0) {
            if (logger == null) {
                throw new ArgumentNullException(nameof(logger));
            }
            if (initialCapacity < 0) {
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Initial size cannot be below 0");
            }

            this.logger = logger.ForContext<QueueTaskScheduler>();

            workerThreadCancellationSource = new CancellationTokenSource();
            // Disposing while a task runs cancels that task's own source, so a task that watches
            // its token can stop early.
            workerThreadCancellationSource.Token.Register(CancelActiveItem);

            queue = new Queue<TaskQueueItem>(initialCapacity);
            if (initialCapacity > 0) {
                instancePool = new DefaultObjectPool<TaskQueueItem>(new TaskQueueItemPoolPolicy(), initialCapacity);
                for (int i = 0; i < initialCapacity; i++) {
                    instancePool.Return(new TaskQueueItem());
                }
            } else {
                instancePool = new DefaultObjectPool<TaskQueueItem>(new TaskQueueItemPoolPolicy());
            }

            isRunning = true;
            // Set before the thread starts, so a scheduler built with startPaused never drains
            // until Resume.
            isPaused = startPaused;
            workerThread = new Thread(() => DequeueLoop(workerThreadCancellationSource.Token)) {
                IsBackground = true
            };
            workerThread.Start();
        }

        /// <summary>
        /// The running task is not interrupted; the worker stops taking new items once it rechecks
        /// isPaused between tasks.
        /// </summary>
        public void Pause() {
            if (isRunning) {
                isPaused = true;
                awakeSignal.Reset();
            }
        }

        /// <summary>
        /// Setting the signal wakes the worker at once instead of after its 500 ms timeout.
        /// </summary>
        public void Resume() {
            if (isRunning) {
                isPaused = false;
                awakeSignal.Set();
            }
        }

        public void ScheduleTask(ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource, Action onTaskInitiated = null, Action onTaskCompleted = null, Action onTaskCancelled = null, Action<Exception> onTaskFailed = null) {
            // After Dispose, isRunning is false, so scheduling throws ObjectDisposedException.
            if (!isRunning)
                throw new ObjectDisposedException(nameof(QueueTaskScheduler), "You cannot schedule new tasks on a manager that has been shutdown, or is currently shutting down.");
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            if (cancellationTokenSource == null)
                throw new ArgumentNullException(nameof(cancellationTokenSource));

            TaskQueueItem item = instancePool.Get();
            item.Setup(GetNextTaskId(), task, progressor, cancellationTokenSource, onTaskInitiated, onTaskCompleted, onTaskCancelled, onTaskFailed);

            Enqueue(item);

            // Signalled after enqueueing so the woken worker finds the item; while paused the
            // worker still wakes but skips draining.
            awakeSignal.Set();
        }

        /// <summary>
        /// Only queued items are affected; the task already executing keeps running. Each item gets
        /// its per-task cancel callback and then the scheduler event, and its token source is not
        /// cancelled.
        /// </summary>
        public void ClearScheduledTasks() {
            lock (queueLock) {
                while (queue.Count > 0) {
                    TaskQueueItem item = queue.Dequeue();
                    item.TaskCancelled(logger);
                    TriggerEvent(onTaskCancelled, item.taskId, item.task, item.progressor, item.cancellationTokenSource);
                    instancePool.Return(item);
                }
            }
        }

        /// <summary>
        /// isRunning is cleared first so new ScheduleTask calls throw and both worker loops stop;
        /// Cancel then wakes the wait and cancels the active task. Dispose does not wait for the
        /// worker.
        /// </summary>
        public void Dispose() {
            isRunning = false;
            workerThreadCancellationSource.Cancel();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private uint GetNextTaskId() {
            return nextTaskId++;
        }

        /// <summary>
        /// Runs from the cancellation registration on the thread that calls Dispose; does nothing
        /// when no task is active.
        /// </summary>
        private void CancelActiveItem() {
            activeItem?.cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The onTaskScheduled handlers run inside the lock, so they finish before the worker can
        /// dequeue this item.
        /// </summary>
        private void Enqueue(TaskQueueItem item) {
            lock (queueLock) {
                queue.Enqueue(item);
                TriggerEvent(onTaskScheduled, item.taskId, item.task, item.progressor, item.cancellationTokenSource);
                EmptySchedulerSignal.Reset();
            }
        }

        /// <summary>
        /// activeItem and the counter change inside the lock, so Count and CancelActiveItem account
        /// for the item from the moment it leaves the queue.
        /// </summary>
        private bool TryDequeue(out TaskQueueItem item) {
            lock (queueLock) {
                item = null;
                if (queue.Count == 0) return false;
                item = queue.Peek();
                activeItem = item;
                item = queue.Dequeue();
                Interlocked.Increment(ref isThreadActivelyProcessingTask);
                return true;
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber cannot stop the
        /// worker or make a scheduling call throw.
        /// </summary>
        private void TriggerEvent(TaskContextEventHandler handler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource) {
            try {
                handler?.Invoke(this, contextId, task, progressor, cancellationTokenSource);
            } catch (Exception ex) {
                logger.Error(ex, "Exception was thrown by eventhandler for scheduler level event.");
            }
        }

        /// <summary>
        /// Same as the other overload, for the failure event that also carries the task's
        /// exception.
        /// </summary>
        private void TriggerEvent(TaskExceptionContextEventHandler handler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource, Exception exception) {
            try {
                handler?.Invoke(this, contextId, task, progressor, cancellationTokenSource, exception);
            } catch (Exception ex) {
                logger.Error(ex, "Exception was thrown by eventhandler for scheduler level event.");
            }
        }

        /// <summary>
        /// A 500 ms timeout still leads to a dequeue attempt, so items are picked up even without a
        /// signal; the reset after waking makes the next pass sleep again.
        /// </summary>
        private void DequeueLoop(CancellationToken shutdownCancellationToken) {
            while (isRunning && !shutdownCancellationToken.IsCancellationRequested) {
                try {
                    logger.Verbose("Worker thread: going to sleep");
                    bool wasSignaled = awakeSignal.Wait(500, shutdownCancellationToken);
                    awakeSignal.Reset();
                    logger.Verbose("Worker thread: awoke from sleep from signal={WasSignaled}", wasSignaled);
                } catch (OperationCanceledException) {
                    logger.Debug("Worker thread: awoke from sleep via cancellation token");
                    break;
                }

                // isRunning and isPaused are rechecked before every item, so Pause and Dispose
                // take effect between tasks.
                while (isRunning && !isPaused && TryDequeue(out TaskQueueItem item)) {
                    // A task cancelled while still queued is reported cancelled without being
                    // executed.
                    if (item.cancellationTokenSource.IsCancellationRequested) {
                        ItemCancelled(item);
                        continue; // this will make it return here to check if it is empty.
                    }

                    // The per-task callback runs before the scheduler event, and every outcome
                    // keeps that order.
                    item.TaskInitiated(logger);
                    TriggerEvent(onTaskInitiated, item.taskId, item.task, item.progressor, item.cancellationTokenSource);
                    try {
                        logger.Debug("{TaskId}:{Task} initiated", item.taskId, item.task);
                        // Runs synchronously on the worker thread, so later items wait until this
                        // returns.
                        item.task.ExecuteTask(item.progressor, item.cancellationTokenSource.Token);
                    } catch (OperationCanceledException) {
                        ItemCancelled(item);
                        continue;
                    } catch (Exception ex) {
                        ItemFailed(item, ex);
                        continue;
                    }
                    ItemCompleted(item);
                }

                if (queue.Count == 0) EmptySchedulerSignal.Set();
            }

            // After the loop ends, leftover queued items are reported cancelled before the
            // shutdown signal is set.
            ClearScheduledTasks();
            logger.Debug("Worker thread: has been shut down");
            WorkerThreadShutdownSignal.Set();
        }

        /// <summary>
        /// Each outcome method logs, invokes the per-task callback, raises the scheduler event,
        /// clears activeItem, returns the item to the pool and decrements the counter; the event
        /// reads the item's fields before the pool clears them.
        /// </summary>
        private void ItemCompleted(TaskQueueItem item) {
            logger.Debug("{TaskId}:{Task} completed", item.taskId, item.task);
            item.TaskCompleted(logger);
            TriggerEvent(onTaskCompleted, item.taskId, item.task, item.progressor, item.cancellationTokenSource);
            activeItem = null;
            instancePool.Return(item);
            Interlocked.Decrement(ref isThreadActivelyProcessingTask);
        }

        /// <summary>
        /// Also used for items found already cancelled before execution.
        /// </summary>
        private void ItemCancelled(TaskQueueItem item) {
            logger.Debug("{TaskId}:{Task} cancelled", item.taskId, item.task);
            item.TaskCancelled(logger);
            TriggerEvent(onTaskCancelled, item.taskId, item.task, item.progressor, item.cancellationTokenSource);
            activeItem = null;
            instancePool.Return(item);
            Interlocked.Decrement(ref isThreadActivelyProcessingTask);
        }

        /// <summary>
        /// The exception goes both to the per-task callback and to the onTaskFailed subscribers.
        /// </summary>
        private void ItemFailed(TaskQueueItem item, Exception ex) {
            logger.Debug("{TaskId}:{Task} failed with {Exception}", item.taskId, item.task, ex);
            item.TaskFailed(logger, ex);
            TriggerEvent(onTaskFailed, item.taskId, item.task, item.progressor, item.cancellationTokenSource, ex);
            activeItem = null;
            instancePool.Return(item);
            Interlocked.Decrement(ref isThreadActivelyProcessingTask);
        }

        #region TaskQueueItem

        /// <summary>
        /// Mutable record of one scheduled task, reused through the pool: Setup fills it and
        /// Cleanup nulls its references when the pool takes it back.
        /// </summary>
        sealed class TaskQueueItem {
            public uint taskId;
            public CancellationTokenSource cancellationTokenSource;

            public Action onTaskInitiated { get; private set; }
            public Action onTaskCompleted { get; private set; }
            public Action onTaskCancelled { get; private set; }
            public Action<Exception> onExceptionThrown { get; private set; }
            public ITask task { get; private set; }
            public Progress<float> progressor { get; private set; }

            public void Setup(
                uint taskId,
                ITask task,
                Progress<float> progressor,
                CancellationTokenSource cancellationTokenSource,
                Action onTaskInitiated,
                Action onTaskCompleted,
                Action onTaskCancelled,
                Action<Exception> onExceptionThrown
            ) {
                this.taskId = taskId;
                this.task = task;
                this.progressor = progressor;
                this.cancellationTokenSource = cancellationTokenSource;
                this.onTaskInitiated = onTaskInitiated;
                this.onTaskCompleted = onTaskCompleted;
                this.onTaskCancelled = onTaskCancelled;
                this.onExceptionThrown = onExceptionThrown;
            }

            public void Cleanup() {
                this.taskId = 0;
                this.task = null;
                this.progressor = null;
                this.cancellationTokenSource = null;
                this.onTaskInitiated = null;
                this.onTaskCompleted = null;
                this.onTaskCancelled = null;
                this.onExceptionThrown = null;
            }

            /// <summary>
            /// Each of the four callback wrappers logs a throwing callback with the task id instead
            /// of letting it escape into the worker loop.
            /// </summary>
            public void TaskInitiated(ILogger logger) {
                try {
                    onTaskInitiated?.Invoke();
                } catch (Exception ex) {
                    logger.Error(ex, "Exception was thrown by eventhandler for task level event. {TaskId}:{Task}", taskId, task);
                }
            }

            public void TaskCompleted(ILogger logger) {
                try {
                    onTaskCompleted?.Invoke();
                } catch (Exception ex) {
                    logger.Error(ex, "Exception was thrown by eventhandler for task level event. {TaskId}:{Task}", taskId, task);
                }
            }

            public void TaskCancelled(ILogger logger) {
                try {
                    onTaskCancelled?.Invoke();
                } catch (Exception ex) {
                    logger.Error(ex, "Exception was thrown by eventhandler for task level event. {TaskId}:{Task}", taskId, task);
                }
            }

            public void TaskFailed(ILogger logger, Exception exception) {
                try {
                    onExceptionThrown?.Invoke(exception);
                } catch (Exception ex) {
                    logger.Error(ex, "Exception was thrown by eventhandler for task level event. {TaskId}:{Task}", taskId, task);
                }
            }
        }

        /// <summary>
        /// Return always accepts the item, so the pool keeps it while it has room, and Cleanup runs
        /// on every return.
        /// </summary>
        sealed class TaskQueueItemPoolPolicy : IPooledObjectPolicy<TaskQueueItem> {
            public TaskQueueItem Create() => new TaskQueueItem();

            public bool Return(TaskQueueItem obj) {
                obj.Cleanup();
                return true;
            }
        }

        #endregion
    }
}
