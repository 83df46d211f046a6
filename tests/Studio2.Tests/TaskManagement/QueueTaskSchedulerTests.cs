/*
 * Exercises the queue scheduler end to end. Tasks are enqueued with ScheduleTask and run one after
 * another on a single background worker. They report through scheduler-wide events and through
 * per-task callbacks. Each test builds its own scheduler and signals from inside task bodies.
 * Every wait is bounded, so a stalled worker fails the test instead of hanging it. Together the
 * tests pin down ordering, pausing, cancellation before and during a run, clearing, failure
 * isolation and disposal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Serilog;
using TaskManagement;
using TaskManagement.Schedulers;
using Xunit;

namespace Studio2.Tests.TaskManagement
{
    public class QueueTaskSchedulerTests
    {
        /// <summary>
        /// Upper bound for every wait in these tests. A passing test returns as soon as its signal
        /// arrives, so this only limits how long a broken scheduler can stall a run.
        /// </summary>
        private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Test task that records which thread ran it and reports progress 0.5 before its optional
        /// body and 1 after. A task whose body returns normally therefore produces exactly two
        /// progress reports.
        /// </summary>
        private sealed class RecordingTask : ITask
        {
            private readonly Action<CancellationToken> _body;
            /// <summary>
            /// Written on the worker thread and read by the test only after a completion signal has
            /// been awaited.
            /// </summary>
            public int ThreadId;

            public RecordingTask(Action<CancellationToken> body = null)
            {
                _body = body;
            }

            public void ExecuteTask(IProgress<float> progressor, CancellationToken cancellationToken)
            {
                ThreadId = Environment.CurrentManagedThreadId;
                progressor?.Report(0.5f);
                _body?.Invoke(cancellationToken);
                progressor?.Report(1f);
            }
        }

        private static QueueTaskScheduler NewScheduler(bool startPaused = false) => new QueueTaskScheduler(new LoggerConfiguration().CreateLogger(), startPaused);

        /// <summary>
        /// Polls the condition every 10 ms and fails the test once WAIT has elapsed. It is used
        /// where a result arrives asynchronously with no signal to wait on.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < WAIT, "condition not reached in time");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void Scheduled_tasks_run_first_in_first_out_on_one_worker_thread_with_events_and_progress()
        {
            // Starting paused lets all three tasks queue before any of them runs. That makes Count
            // 3 and gives the ids 1, 2 and 3 in scheduling order.
            using var scheduler = NewScheduler(startPaused: true);
            var order = new ConcurrentQueue<string>();
            var events = new ConcurrentQueue<string>();
            var progress = new ConcurrentBag<float>();
            scheduler.onTaskScheduled += (s, id, task, p, cts) => events.Enqueue("scheduled " + id);
            scheduler.onTaskInitiated += (s, id, task, p, cts) => events.Enqueue("initiated " + id);
            scheduler.onTaskCompleted += (s, id, task, p, cts) => events.Enqueue("completed " + id);
            // Counts down from the per-task completion callbacks only. Reaching zero is not taken
            // to mean that all scheduler events have been queued, so those are polled separately
            // below.
            var done = new CountdownEvent(3);
            var tasks = new List<RecordingTask>();

            foreach (var name in new[] { "a", "b", "c" })
            {
                var task = new RecordingTask(_ => order.Enqueue(name));
                tasks.Add(task);
                scheduler.ScheduleTask(task, new Progress<float>(progress.Add), new CancellationTokenSource(), onTaskCompleted: () => done.Signal());
            }

            Assert.Equal(3, scheduler.Count);
            Assert.False(scheduler.IsProcessing);
            scheduler.Resume();
            Assert.True(done.Wait(WAIT));
            // Nine entries: three scheduled while paused, then one initiated and one completed for
            // each task.
            WaitUntil(() => events.Count == 9);

            Assert.Equal(new[] { "a", "b", "c" }, order);
            Assert.Equal(new[] { "scheduled 1", "scheduled 2", "scheduled 3", "initiated 1", "completed 1", "initiated 2", "completed 2", "initiated 3", "completed 3" }, events);
            // One distinct thread id across all three tasks shows a single worker, and that worker
            // differs from the test thread.
            Assert.Single(new HashSet<int> { tasks[0].ThreadId, tasks[1].ThreadId, tasks[2].ThreadId });
            Assert.NotEqual(Environment.CurrentManagedThreadId, tasks[0].ThreadId);
            // Progress<float> posts its reports instead of calling the handler inline. The six
            // reports, two per task, are therefore polled for.
            WaitUntil(() => progress.Count == 6);
            // The empty signal is expected once the queue drains, after which Count is 0.
            Assert.True(scheduler.EmptySchedulerSignal.WaitOne(WAIT));
            Assert.Equal(0, scheduler.Count);
        }

        [Fact]
        public void A_paused_scheduler_keeps_its_tasks_until_resumed()
        {
            using var scheduler = NewScheduler();
            var ran = new ManualResetEventSlim();
            scheduler.Pause();
            scheduler.ScheduleTask(new RecordingTask(_ => ran.Set()), null, new CancellationTokenSource());

            // A 700 ms window in which the paused worker must not start the task. The task stays
            // counted while it waits.
            Assert.False(ran.Wait(TimeSpan.FromMilliseconds(700)));
            Assert.Equal(1, scheduler.Count);
            Assert.False(scheduler.IsProcessing);

            scheduler.Resume();
            Assert.True(ran.Wait(WAIT));
            Assert.True(scheduler.IsProcessing);
        }

        [Fact]
        public void Cancelling_stops_the_running_task_skips_a_cancelled_queued_one_and_clearing_cancels_the_waiting_ones()
        {
            using var scheduler = NewScheduler();
            var cancelledIds = new ConcurrentQueue<uint>();
            scheduler.onTaskCancelled += (s, id, task, p, cts) => cancelledIds.Enqueue(id);
            var firstStarted = new ManualResetEventSlim();
            var thirdStarted = new ManualResetEventSlim();
            var releaseThird = new ManualResetEventSlim();
            // running is the token of the task that will be executing; skipped belongs to a task
            // that is still queued when cancelled.
            var running = new CancellationTokenSource();
            var skipped = new CancellationTokenSource();
            var skippedRan = false;
            var cleared = 0;

            // Task 1 blocks until its token is cancelled and then throws. The test expects this to
            // be reported through onTaskCancelled with id 1.
            scheduler.ScheduleTask(new RecordingTask(token =>
            {
                firstStarted.Set();
                token.WaitHandle.WaitOne();
                token.ThrowIfCancellationRequested();
            }), null, running);
            // Waiting for task 1 to start makes it the running task, not a queued one, when the
            // others are added.
            Assert.True(firstStarted.Wait(WAIT));
            scheduler.ScheduleTask(new RecordingTask(_ => skippedRan = true), null, skipped);
            scheduler.ScheduleTask(new RecordingTask(_ =>
            {
                thirdStarted.Set();
                releaseThird.Wait();
            }), null, new CancellationTokenSource());
            scheduler.ScheduleTask(new RecordingTask(), null, new CancellationTokenSource(), onTaskCancelled: () => Interlocked.Increment(ref cleared));
            // Order matters here. Task 2's token is cancelled before task 1 is released, so the
            // worker finds task 2 already cancelled when it reaches it. Task 2 is then skipped
            // without running its body and is reported as id 2.
            skipped.Cancel();
            running.Cancel();

            Assert.True(thirdStarted.Wait(WAIT));
            Assert.Equal(new uint[] { 1, 2 }, cancelledIds);
            Assert.False(skippedRan);
            // Count includes the running task: task 3 executing plus task 4 waiting gives 2.
            Assert.Equal(2, scheduler.Count);

            // Clearing cancels only the waiting task. Task 4 fires its own callback and the
            // scheduler event with id 4. The running task 3 stays and keeps Count at 1 until it is
            // released.
            scheduler.ClearScheduledTasks();
            Assert.Equal(1, cleared);
            Assert.Equal(new uint[] { 1, 2, 4 }, cancelledIds);
            Assert.Equal(1, scheduler.Count);
            releaseThird.Set();
            WaitUntil(() => scheduler.Count == 0);
        }

        [Fact]
        public void A_failing_task_reports_its_exception_and_the_next_task_still_runs()
        {
            using var scheduler = NewScheduler();
            var failure = new InvalidOperationException("broken export");
            Exception schedulerLevel = null;
            Exception taskLevel = null;
            var nextRan = new ManualResetEventSlim();
            scheduler.onTaskFailed += (s, id, task, p, cts, ex) => schedulerLevel = ex;

            // The same exception instance is expected at both the per-task callback and the
            // scheduler event, and the following task must still complete.
            scheduler.ScheduleTask(new RecordingTask(_ => throw failure), null, new CancellationTokenSource(), onTaskFailed: ex => taskLevel = ex);
            scheduler.ScheduleTask(new RecordingTask(), null, new CancellationTokenSource(), onTaskCompleted: nextRan.Set);

            Assert.True(nextRan.Wait(WAIT));
            Assert.Same(failure, taskLevel);
            Assert.Same(failure, schedulerLevel);
        }

        [Fact]
        public void Disposing_cancels_the_active_task_shuts_the_worker_down_and_refuses_new_tasks()
        {
            // Not in a using block, because the test disposes the scheduler explicitly and then
            // checks its disposed state.
            var scheduler = NewScheduler();
            var started = new ManualResetEventSlim();
            var activeCancelled = new ManualResetEventSlim();
            var active = new CancellationTokenSource();

            scheduler.ScheduleTask(new RecordingTask(token =>
            {
                started.Set();
                token.WaitHandle.WaitOne();
                token.ThrowIfCancellationRequested();
            }), null, active, onTaskCancelled: activeCancelled.Set);
            Assert.True(started.Wait(WAIT));

            // Disposal is expected to cancel the active task's token and let the task end as
            // cancelled. It should also signal worker shutdown and make any later ScheduleTask
            // call throw ObjectDisposedException.
            scheduler.Dispose();

            Assert.True(active.IsCancellationRequested);
            Assert.True(activeCancelled.Wait(WAIT));
            Assert.True(scheduler.WorkerThreadShutdownSignal.WaitOne(WAIT));
            Assert.Throws<ObjectDisposedException>(() => scheduler.ScheduleTask(new RecordingTask(), null, new CancellationTokenSource()));
        }
    }
}
