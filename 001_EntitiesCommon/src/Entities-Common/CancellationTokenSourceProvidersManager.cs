/*
 * Keeps one lazily created provider per cancellation category, so async work can run under a
 * tracked token and every outstanding token of a category, or of all categories, can be cancelled
 * in one call. RunAsyncActionWithCancellationToken gets the category's provider, passes a new
 * source to the action and, in its finally block, cancels and drops that source whatever the
 * outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Entities.Common
{
    public enum CancellationTokenSourceTypes
    {
        CancelOnRuntimeDispose,
        CancelOnMotionLibraryPageChange
    }

    public static class CancellationTokenSourceProvidersManager
    {
        private static readonly Dictionary<CancellationTokenSourceTypes, CancellationTokenSourceProvider> cancellationTokenSourceProviders =
            new Dictionary<CancellationTokenSourceTypes, CancellationTokenSourceProvider>();

        public static void CancelAndDisposeAll()
        {
            // Enum.GetValues walks every category; CancelAndDispose skips categories that never
            // got a provider.
            foreach (var tokenType in Enum.GetValues(typeof(CancellationTokenSourceTypes)))
                CancelAndDispose((CancellationTokenSourceTypes)tokenType);
        }

        public static void CancelAndDispose(CancellationTokenSourceTypes tokenSourceType)
        {
            // A missing provider means no token of this type was issued, so there is nothing to
            // cancel. An existing provider stays in the dictionary and is reused.
            if (cancellationTokenSourceProviders.ContainsKey(tokenSourceType))
                cancellationTokenSourceProviders[tokenSourceType].CancelDisposeAndRemoveCancellationTokenSources();
        }

        internal static CancellationTokenSourceProvider GetCancellationTokenSourceProviderOfType(CancellationTokenSourceTypes cancellationTokenSourceType)
        {
            // Providers are created on first request, so each category has at most one provider.
            if (!cancellationTokenSourceProviders.ContainsKey(cancellationTokenSourceType))
                cancellationTokenSourceProviders.Add(cancellationTokenSourceType, new CancellationTokenSourceProvider());

            return cancellationTokenSourceProviders[cancellationTokenSourceType];
        }

        public static async Task<ReturnType> RunAsyncActionWithCancellationToken<ReturnType>(Func<CancellationTokenSource, Task<ReturnType>> action)
            where ReturnType : class
        {
            // Without an explicit category, tokens belong to CancelOnRuntimeDispose.
            return await RunAsyncActionWithCancellationToken(action, CancellationTokenSourceTypes.CancelOnRuntimeDispose);
        }

        public static async Task<ReturnType> RunAsyncActionWithCancellationToken<ReturnType>(Func<CancellationTokenSource, Task<ReturnType>> action,
            CancellationTokenSourceTypes cancellationTokenSourceType) where ReturnType : class
        {
            var cancellationTokenSourceProvider = GetCancellationTokenSourceProviderOfType(cancellationTokenSourceType);

            // The using disposes the source again after the finally block has disposed it; a
            // second Dispose on a CancellationTokenSource has no effect.
            using (var cancellationTokenSource = cancellationTokenSourceProvider.GetCancellationTokenSource())
            {
                try
                {
                    return await action(cancellationTokenSource);
                }
                catch (OperationCanceledException)
                {
                    // Any OperationCanceledException becomes null, including one raised by some
                    // other token, which is why ReturnType is restricted to reference types.
                    return null;
                }
                catch { throw; }
                finally
                {
                    // This also runs after success, so the source is always cancelled and then
                    // removed, and later bulk cancels no longer see it.
                    cancellationTokenSourceProvider.RemoveReferenceToCancellationTokenSource(cancellationTokenSource);
                }
            }
        }
    }
}
