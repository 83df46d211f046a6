// Stand-in for name resolution of the backend's hosts: the program addresses its backend by the placeholder *.example
// host names of JalvorixUrls; requests to those hosts go to the backend stand-in on 127.0.0.1. Its address is set when a
// BackendServer starts in this process, or from the STUDIO2_BACKEND_URL environment variable (e.g. http://127.0.0.1:48080).
using System;

namespace Stubs.Servers
{
    public static class BackendAddress
    {
        private const string PLACEHOLDER_DOMAIN = ".example";

        public static Uri Url { get; set; } = FromEnvironment();

        /// <summary>The address a request for <paramref name="endpoint"/> is sent to; the original host is kept in the path's place.</summary>
        public static Uri Resolve(Uri endpoint)
        {
            if (Url == null || !endpoint.Host.EndsWith(PLACEHOLDER_DOMAIN, StringComparison.OrdinalIgnoreCase))
                return endpoint;

            return new Uri(Url, "/" + endpoint.Host + endpoint.AbsolutePath);
        }

        private static Uri FromEnvironment()
        {
            var value = Environment.GetEnvironmentVariable("STUDIO2_BACKEND_URL");
            return string.IsNullOrEmpty(value) ? null : new Uri(value);
        }
    }
}
