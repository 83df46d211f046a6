/*
 * Checks the static cancellation-token manager. An action started with a category gets a token
 * source, and cancelling that category, or all categories, cancels it. Such actions then complete
 * with null rather than throwing. An action started without a category keeps running, and
 * exceptions that are not cancellations still reach the awaiting caller. Each test waits for its
 * actions to signal that they have started before it cancels.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Entities.Common;
using Xunit;

namespace Studio2.Tests.Common
{
    public class CancellationGroupsTests
    {
        /// <summary>
        /// Marks the action as started, then waits forever on the source's token. The continuation
        /// also takes that token, so cancelling leaves the returned task canceled and it never
        /// yields "finished".
        /// </summary>
        private static Task<string> WaitForCancellation(CancellationTokenSource source, TaskCompletionSource<bool> started)
        {
            started.SetResult(true);
            return Task.Delay(Timeout.Infinite, source.Token).ContinueWith(_ => "finished", source.Token);
        }

        [Fact]
        public async Task Cancelling_a_category_makes_its_running_actions_return_null_and_leaves_other_categories_running()
        {
            var pageStarted = new TaskCompletionSource<bool>();
            var runtimeStarted = new TaskCompletionSource<bool>();
            // The test completes this itself so the uncategorised action can finish with a value.
            var release = new TaskCompletionSource<string>();

            var pageAction = CancellationTokenSourceProvidersManager.RunAsyncActionWithCancellationToken(
                source => WaitForCancellation(source, pageStarted), CancellationTokenSourceTypes.CancelOnMotionLibraryPageChange);
            var runtimeAction = CancellationTokenSourceProvidersManager.RunAsyncActionWithCancellationToken(source =>
            {
                runtimeStarted.SetResult(true);
                return release.Task;
            });
            await Task.WhenAll(pageStarted.Task, runtimeStarted.Task);

            CancellationTokenSourceProvidersManager.CancelAndDispose(CancellationTokenSourceTypes.CancelOnMotionLibraryPageChange);

            // WaitAsync bounds each wait at 10 s, so a missed cancellation fails the test instead
            // of hanging it.
            Assert.Null(await pageAction.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(runtimeAction.IsCompleted);
            release.SetResult("scene list");
            Assert.Equal("scene list", await runtimeAction.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task Cancelling_all_categories_ends_every_action_while_other_failures_still_reach_the_caller()
        {
            var started = new[] { new TaskCompletionSource<bool>(), new TaskCompletionSource<bool>() };
            var first = CancellationTokenSourceProvidersManager.RunAsyncActionWithCancellationToken(
                source => WaitForCancellation(source, started[0]), CancellationTokenSourceTypes.CancelOnMotionLibraryPageChange);
            var second = CancellationTokenSourceProvidersManager.RunAsyncActionWithCancellationToken(
                source => WaitForCancellation(source, started[1]), CancellationTokenSourceTypes.CancelOnRuntimeDispose);
            await Task.WhenAll(started[0].Task, started[1].Task);

            CancellationTokenSourceProvidersManager.CancelAndDisposeAll();

            Assert.Null(await first.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Null(await second.WaitAsync(TimeSpan.FromSeconds(10)));
            // An exception thrown by the action itself, rather than a cancellation, comes out of
            // the await unchanged.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                CancellationTokenSourceProvidersManager.RunAsyncActionWithCancellationToken<string>(_ => throw new InvalidOperationException("no network")));
        }
    }
}
