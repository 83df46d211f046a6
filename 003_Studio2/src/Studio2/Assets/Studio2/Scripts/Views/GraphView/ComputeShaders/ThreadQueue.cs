/*
 * Batches tasks from an owner and runs each batch on one .NET thread-pool worker, one batch at a
 * time. AssignTask fills a pending list, and LateUpdate moves it into the served list once the
 * previous batch is done. The worker runs each action itself and hands beforeAction and callback
 * to AddTaskToMainThread. The currentlyProcessing flag, shared with the worker, blocks a new batch
 * until the worker resets it.
 */
using System.Collections.Generic;
using System.Threading;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    /// <summary>
    /// Garbage second department to test the threadpool. Has error handling but should
    /// be treated as training wheels.
    /// </summary>
    public class ThreadQueue : Threadable
    {
        /// <summary>
        /// Pending tasks. They are moved all at once into servedTasks when a batch starts.
        /// </summary>
        private List<ThreadedTask> queueTasks = new List<ThreadedTask>();
        private List<ThreadedTask> servedTasks = new List<ThreadedTask>();
        private bool currentlyProcessing;

        public IThreadOwner owner;
        public GameObject ownerComp;

        Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ThreadQueue>().WithUnityContext(this);
        }

        public static ThreadQueue Create(IThreadOwner owner)
        {
            var go = new GameObject("ThreadPool");
            var script = go.AddComponent<ThreadQueue>();
            script.owner = owner;
            script.ownerComp = owner.gameObject;
            return script;
        }

        public void Dispose()
        {
            Destroy(gameObject);
        }

        public void AssignTask(ThreadedTask task)
        {
            queueTasks.Add(task);
        }

        public void ClearUnserved()
        {
            // Drops only pending tasks. A batch already handed to the worker keeps running.
            queueTasks.Clear();
        }

        void LateUpdate()
        {
            if (currentlyProcessing) return;
            if (servedTasks.Count == 0)
            {
                servedTasks.AddRange(queueTasks);
                queueTasks.Clear();
            }

            if (servedTasks.Count > 0)
            {
                currentlyProcessing = true;
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        for (int i = 0; i < servedTasks.Count; i++)
                        {
                            // Stops the batch once the owner is no longer alive. The finally block
                            // still clears the rest, so those tasks are dropped, not retried.
                            if (!owner.Alive()) return;
                            if (servedTasks[i].beforeAction != null) AddTaskToMainThread(servedTasks[i].beforeAction);
                            if (servedTasks[i].action != null) servedTasks[i].action();
                            if (servedTasks[i].callback != null) AddTaskToMainThread(servedTasks[i].callback);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _logger.Error(ex, "Failed to execute threaded action");
                    }
                    finally
                    {
                        // Runs after success, early return or a logged exception, so the remaining
                        // tasks are discarded and the next LateUpdate can start a fresh batch.
                        servedTasks.Clear();
                        currentlyProcessing = false;
                    }
                });
            }
        }
    }
}
