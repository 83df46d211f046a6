/*
 * Starts the backend server and points the runtime's team services and a public API client at it,
 * so the Mixpanel events the studio publishes can be read back for assertions. Tests that use it
 * join the Telemetry collection, which disables parallel runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GarmeDor;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Newtonsoft.Json.Linq;
using Serilog;
using Stubs.Servers;
using Studio2.Tests.Backend;
using Xunit;

namespace Studio2.Tests.Telemetry
{
    [CollectionDefinition(NAME, DisableParallelization = true)]
    public class TelemetryCollection
    {
        public const string NAME = "Telemetry";
    }

    /// <summary>The backend stand-in on a free port, and the studio's Mixpanel publisher sending to it.</summary>
    internal sealed class TelemetryBackend : IDisposable
    {
        private readonly RmpPublicApi _publicApi;

        public BackendServer Server { get; private set; }

        public TelemetryBackend()
        {
            // Shipped settings are applied before the server starts and before
            // SettingsManager.Current is read below.
            TestBackend.UseShippedSettings();
            Server = TestBackend.Start();
            _publicApi = new RmpPublicApi(new LoggerConfiguration().CreateLogger(), AuthEnvironment.Production, new ResiliencePolicy());
            StudioRuntimeUnity.InitializeTeamServices(AuthEnvironment.Production, SettingsManager.Current, _publicApi);
        }

        /// <summary>The events the backend received, oldest first.</summary>
        public JObject[] Events => Server.Operations<PublicApiBackend>().MixpanelEvents.ToArray();

        /// <summary>
        /// Fails unless exactly one received event has this name.
        /// </summary>
        public JObject Single(string eventName) => Assert.Single(Events, e => (string)e["event_name"] == eventName);

        public void StopServer() => Server.Dispose();

        /// <summary>Starts another server (after <see cref="StopServer"/>), to which the studio's requests then go.</summary>
        public void StartServer() => Server = TestBackend.Start();

        /// <summary>
        /// Polls every 10 ms and fails the assertion once 10 seconds have passed without the
        /// condition becoming true.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "condition not reached in time");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Disposes whichever server is current, including one started by StartServer.
        /// </summary>
        public void Dispose()
        {
            _publicApi.Dispose();
            Server.Dispose();
        }
    }
}
