using System;

namespace GarmeDor
{
    public static class ResiliencePolicyProvider
    {
        private static readonly Lazy<ResiliencePolicy> s_sharedAppSyncPolicy = new Lazy<ResiliencePolicy>(() => new ResiliencePolicy());

        /// <summary>
        /// The policy shared by the backend clients, so that they share one response cache.
        /// </summary>
        public static ResiliencePolicy GetSharedAppSyncPolicy() => s_sharedAppSyncPolicy.Value;
    }
}
