// Stand-in for Unity's UnityEngine.UnitySynchronizationContext (UnityEngine.CoreModule): the main thread's context, whose
// posted work (an await's continuation begun on the main thread) runs in the frame loop, after Update and the coroutines.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> queue =
            new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state, null));

        /// <summary>Runs at once on the main thread; from another thread, waits until a frame has run it.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            queue.Enqueue((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work posted before this call; work posted while it runs waits for the next frame.</summary>
        internal void ExecuteTasks()
        {
            for (int count = queue.Count; count > 0 && queue.TryDequeue(out var work); count--)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    work.done?.Set();
                }
            }
        }
    }
}
