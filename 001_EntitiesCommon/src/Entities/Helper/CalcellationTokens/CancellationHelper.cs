using System.Threading;

namespace Entities.Helper.CalcellationTokens
{
    public static class CancellationHelper
    {
        /// <summary>
        /// A source that cancels itself after <paramref name="timeoutMilliseconds"/>.
        /// </summary>
        public static CancellationTokenSource GetSourceWithTimeout(int timeoutMilliseconds)
        {
            return new CancellationTokenSource(timeoutMilliseconds);
        }
    }
}
