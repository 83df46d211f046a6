using System;
using System.Net.Http;
using GraphQL;
using Microsoft.Extensions.Caching.Memory;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;

namespace GarmeDor
{
    /// <summary>
    /// Caching and retries for backend requests. A response is cached under the request's key (the context's operation key)
    /// for the time-to-live the caller puts in the context (<see cref="ContextualTtl"/>); responses carrying errors are not
    /// cached. Requests failing in transport are retried.
    /// </summary>
    public class ResiliencePolicy
    {
        private const int RETRY_COUNT = 2;
        private static readonly TimeSpan RETRY_BASE_DELAY = TimeSpan.FromMilliseconds(200);

        private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        public IAsyncPolicy AsyncPolicy { get; }

        public ResiliencePolicy()
        {
            var cachePolicy = Policy.CacheAsync(new MemoryCacheProvider(_cache), new SuccessfulResponseTtl());
            var retryPolicy = Policy.Handle<HttpRequestException>()
                .WaitAndRetryAsync(RETRY_COUNT, attempt => RETRY_BASE_DELAY * attempt);
            AsyncPolicy = Policy.WrapAsync(cachePolicy, retryPolicy);
        }

        public void RemoveCacheEntry(string requestKey)
        {
            _cache.Remove(requestKey);
        }

        private sealed class SuccessfulResponseTtl : ITtlStrategy
        {
            private readonly ContextualTtl _contextualTtl = new ContextualTtl();

            public Ttl GetTtl(Context context, object result)
            {
                if (result is IGraphQLResponse response && (response.Errors?.Length > 0 || response.Data == null))
                    return new Ttl(TimeSpan.Zero);

                return _contextualTtl.GetTtl(context, result);
            }
        }
    }
}
