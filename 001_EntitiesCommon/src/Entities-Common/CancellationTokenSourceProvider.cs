/*
 * Tracks every CancellationTokenSource it hands out so each can be cancelled and disposed alone or
 * all together. Sources are created and recorded in one set, and removal cancels, disposes and
 * forgets a source.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace Entities.Common
{
    public class CancellationTokenSourceProvider
    {
        private readonly HashSet<CancellationTokenSource> cancellationTokenSources = new HashSet<CancellationTokenSource>();

        public CancellationTokenSource GetCancellationTokenSource()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            cancellationTokenSources.Add(cancellationTokenSource);

            return cancellationTokenSource;
        }

        public void RemoveReferenceToCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // Cancel runs before Dispose so code holding the token sees cancellation. A source
                // that is already disposed throws ObjectDisposedException here; it is swallowed so
                // the set entry is still removed.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            catch (ObjectDisposedException) { }

            catch { throw; }

            cancellationTokenSources.Remove(cancellationTokenSource);
        }

        public void CancelDisposeAndRemoveCancellationTokenSources()
        {
            // ToList takes a snapshot because each call removes from the set, and changing a
            // HashSet while enumerating it throws InvalidOperationException.
            foreach (var cancellationTokenSource in cancellationTokenSources.ToList())
                RemoveReferenceToCancellationTokenSource(cancellationTokenSource);
        }
    }
}
