/*
 * Checks how JalvorixProfilerManager shares profilers: two subscriptions with the same kind of
 * factory must return one ErrorMessageCountProfiler, which keeps counting while a subscriber
 * remains.
 */
using DorvaTix;
using DorvaTix.Profilers;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Start
{
    [Collection("Start")]
    public class ProfilerTests
    {
        [Fact]
        public void SubscribersShareOneProfilerThatStopsWithTheLastOne()
        {
            UnityPlayerLoop.Reset();
            var go = new GameObject("Profiling");
            var manager = go.AddComponent<JalvorixProfilerManager>();
            var receiver = go.AddComponent<StudioRuntimeUnity>();

            var first = manager.Subscribe(() => new ErrorMessageCountProfiler(receiver));
            var second = manager.Subscribe(() => new ErrorMessageCountProfiler(receiver));
            manager.Unsubscribe(first);
            // Only the LogError made between the two unsubscribes may be counted. The exception is
            // not an error message, and the last error comes after the last subscriber has left,
            // so currentValue must be 1.
            Debug.LogError("counted");
            Debug.LogException(new System.InvalidOperationException("not an error message"));
            manager.Unsubscribe(second);
            Debug.LogError("after the last subscriber left");

            Assert.Same(first, second);
            Assert.Equal(1, second.currentValue);
            UnityPlayerLoop.Reset();
        }
    }
}
