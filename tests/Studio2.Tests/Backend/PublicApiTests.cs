/*
 * Runs RmpPublicApi and a plain AppSyncClient against an in-process backend server started per
 * test. The tests cover reading incidents and maintenances, a request-token sign-in pushed over a
 * subscription, and usage events recorded on the server. They also cover incident push events,
 * caching of status queries, a retry after a server-side failure, and the mapping of backend error
 * codes to ApiException results. Three tests load the shipped settings first, which sets the
 * resilience feature flag from them. Subscription tests wait until the server counts the
 * subscriber before triggering the push.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using Newtonsoft.Json.Linq;
using Serilog;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Backend
{
    [Collection(TestBackend.NAME)]
    public class PublicApiTests
    {
        /// <summary>
        /// A logger with no sinks, so the API under test can log without producing output.
        /// </summary>
        private static readonly ILogger s_logger = new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// Polls the condition every 10 ms and fails the test once 10 seconds have passed, so a
        /// subscriber that never registers ends the test instead of hanging it.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "condition not reached in time");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Creates an open, major incident through a GraphQL mutation on the server and returns the
        /// raw response; the subscription test reads data.createIncident.id from it.
        /// </summary>
        private static JObject PostIncident(BackendServer server, string title)
        {
            return server.Execute("mutation($input: IncidentInput!) { createIncident(input: $input) { id title } }",
                new JObject { ["input"] = new JObject { ["title"] = title, ["severity"] = "major", ["state"] = "open", ["message"] = "Sync is delayed" } });
        }

        [Fact]
        public async Task Public_api_reads_status_signs_in_through_a_request_token_and_tracks_usage_on_the_backend()
        {
            // Sets the resilience flag from the shipped settings before the API is built or any
            // request is made.
            TestBackend.UseShippedSettings();
            using var server = TestBackend.Start();
            using var api = new RmpPublicApi(s_logger, AuthEnvironment.Production, new ResiliencePolicy());
            PostIncident(server, "Cloud sync outage");
            // The maintenance time is given in UTC so that the check below can compare it exactly.
            server.Execute("mutation { createMaintenance(input: {title: \"Database upgrade\", notify_at: \"2026-12-11T08:00:00Z\"}) { id } }");

            var incidents = await api.ListIncidents(throwOnError: true);
            var maintenances = await api.ListMaintenances(throwOnError: true);
            Assert.Equal("Cloud sync outage", Assert.Single(incidents).title);
            Assert.Equal("major", incidents[0].severity);
            // notify_at is converted to UTC before the comparison, so the result does not depend
            // on the machine's time zone: 08:00Z must come back as 8:00.
            Assert.Equal(new DateTime(2026, 12, 11, 8, 0, 0), Assert.Single(maintenances).notify_at?.ToUniversalTime());

            // A fresh request token carries the client id but no access token until it is signed
            // in on the server.
            var pending = await api.CreateRequestToken("studio-2-client");
            Assert.Equal("studio-2-client", pending.client_id);
            Assert.Null(pending.access_token);
            var signedIn = new TaskCompletionSource<RmpRequestTokenInfo>();
            // The subscription task is kept so its completion can be awaited after unsubscribing.
            var subscription = api.SubscribeToTokenChange(pending.request_id, signedIn.SetResult);
            // The sign-in mutation is sent only once the server counts one onTokenChange
            // subscriber; sent earlier, the change could be pushed before the client listens.
            WaitUntil(() => server.SubscriberCount("onTokenChange") == 1);
            server.Execute("mutation($id: ID!) { signInRequestToken(request_id: $id, username: \"ana\", email: \"ana@studio.example\") { request_id } }",
                new JObject { ["id"] = pending.request_id });
            // WaitAsync bounds the wait to 10 seconds, so a push that never arrives fails with a
            // TimeoutException instead of blocking.
            var token = await signedIn.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(pending.request_id, token.request_id);
            Assert.Equal("ana", token.username);
            Assert.False(string.IsNullOrEmpty(token.access_token));
            // Unsubscribing must end the subscription task, which is expected to complete with
            // true within 10 seconds.
            api.UnsubscribeToTokenChange(pending.request_id);
            Assert.True(await subscription.WaitAsync(TimeSpan.FromSeconds(10)));

            // Event properties travel as a JSON string; the check of event_properties.os further
            // down expects the server to hold them as an object.
            Assert.True(await api.TrackInMixpanelIL2CPP(new RmpMixpanelInput { client_id = "studio-2-client", event_name = "studio_started", event_properties = "{\"os\":\"Linux\"}" }));
            var batch = new RmpBatchEventInput { client_id = "studio-2-client" };
            batch.events.Add(new RmpEventInput { event_name = "scene_opened", event_properties = "{}", time = DateTime.UtcNow });
            Assert.True(await api.TrackEvents(batch));

            // Reads back what the server's public-API handler recorded, so the test can check that
            // both tracking calls reached it with their fields.
            var received = server.Operations<PublicApiBackend>();
            var mixpanel = Assert.Single(received.MixpanelEvents);
            Assert.Equal("studio_started", (string)mixpanel["event_name"]);
            Assert.Equal("Linux", (string)mixpanel["event_properties"]["os"]);
            // The input sets no distinct_id, yet a non-empty one must have been recorded.
            Assert.False(string.IsNullOrEmpty((string)mixpanel["distinct_id"]));
            Assert.Equal("scene_opened", (string)Assert.Single(received.TrackedEvents)["event_name"]);
        }

        [Fact]
        public async Task Incident_subscription_receives_incidents_as_they_are_posted()
        {
            using var server = TestBackend.Start();
            using var api = new RmpPublicApi(s_logger, AuthEnvironment.Staging, new ResiliencePolicy());
            var received = new TaskCompletionSource<RmpIncident>();

            // The returned task is discarded; the test waits on the callback's
            // TaskCompletionSource instead.
            _ = api.SubscribeToIncidentEvents(received.SetResult);
            // An incident posted before the server sees the subscriber could be pushed to nobody.
            WaitUntil(() => server.SubscriberCount("onIncidentEvents") == 1);
            var posted = PostIncident(server, "Login degraded");

            var incident = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The pushed incident must carry the id that the server assigned in its mutation
            // response.
            Assert.Equal((string)posted["data"]["createIncident"]["id"], incident.id);
            Assert.Equal("Login degraded", incident.title);
            api.UnsubscribeToIncidentEvents();
        }

        [Fact]
        public async Task Status_queries_are_answered_from_the_cache_within_their_time_to_live()
        {
            TestBackend.UseShippedSettings();
            using var server = TestBackend.Start();
            var policy = new ResiliencePolicy();
            // This instance keeps its cache across the two reads below.
            using var api = new RmpPublicApi(s_logger, AuthEnvironment.Production, policy);
            PostIncident(server, "First");

            Assert.Single(await api.ListIncidents());
            PostIncident(server, "Second");
            // The second incident is posted after the first read, so a second read that still
            // returns one entry was answered from the cache within its time to live.
            Assert.Single(await api.ListIncidents());

            // A new instance starts with an empty cache and sees both incidents, in the order they
            // were posted.
            using var uncached = new RmpPublicApi(s_logger, AuthEnvironment.Production, new ResiliencePolicy());
            Assert.Equal(new[] { "First", "Second" }, (await uncached.ListIncidents()).Select(i => i.title));
        }

        [Fact]
        public async Task A_request_failing_on_the_server_side_is_retried()
        {
            TestBackend.UseShippedSettings();
            using var server = TestBackend.Start();
            var attempts = 0;
            // Replaces the listMaintenances resolver: the first call throws as a server-side
            // failure, and every later call returns one maintenance.
            server.Query("listMaintenances", _ =>
            {
                if (++attempts == 1)
                    throw new InvalidOperationException("database restarting");
                return new JArray(new JObject { ["id"] = "m-1", ["title"] = "Database upgrade" });
            });
            using var api = new RmpPublicApi(s_logger, AuthEnvironment.Production, new ResiliencePolicy());

            Assert.Equal("Database upgrade", Assert.Single(await api.ListMaintenances(throwOnError: true)).title);
            // Exactly two attempts means one failed call and one successful retry; a count of 1
            // would mean no retry was made.
            Assert.Equal(2, attempts);
        }

        /// <summary>
        /// Test subclass that exposes AppSyncClient's protected API-key header and query methods,
        /// built with null for the third constructor argument and for the resilience policy.
        /// </summary>
        private sealed class UnauthenticatedClient : AppSyncClient
        {
            public UnauthenticatedClient(string endPoint) : base(s_logger, endPoint, null, (ResiliencePolicy)null)
            {
            }

            public void UseApiKey(string key) => SetApiKeyHeader(key);

            public Task<GraphQL.GraphQLResponse<JObject>> Ask(string query, bool throwOnError) => Query<JObject>(query, throwOnError: throwOnError);
        }

        /// <summary>
        /// The null row sends no API key and expects NOT_AUTHORIZED; each other row sends a key and
        /// expects the backend's code to map to the listed result, with 999.999 giving
        /// UNKNOWN_ERROR.
        /// </summary>
        [Theory]
        [InlineData(null, ApiException.ApiResult.NOT_AUTHORIZED)]
        [InlineData("000.001", ApiException.ApiResult.INTERNAL_SERVER_ERROR)]
        [InlineData("300.003", ApiException.ApiResult.PROJECT_NOT_FOUND)]
        [InlineData("300.016", ApiException.ApiResult.DEVICE_NOT_FOUND_FOR_TEAM)]
        [InlineData("999.999", ApiException.ApiResult.UNKNOWN_ERROR)]
        public async Task Backend_errors_map_to_api_results(string code, ApiException.ApiResult expected)
        {
            using var server = TestBackend.Start();
            // Every getProject request fails with the row's code, and the message carries the
            // requested project_id, read with RequireString.
            server.Query("getProject", request => throw new BackendException(code, "project " + request.RequireString("project_id")));
            using var client = new UnauthenticatedClient(JalvorixUrls.GetRmpApiUrl(AuthEnvironment.Production));
            // Only rows that have a code set the key, so the null row runs unauthenticated.
            if (code != null)
                client.UseApiKey("da2-test");

            var error = await Assert.ThrowsAsync<ApiException>(() => client.Ask("query { getProject(project_id: \"p-1\") { project_id } }", throwOnError: true));
            Assert.Equal(expected, error.Result);
            // With throwOnError false, the same failure gives a null response instead of an
            // exception.
            Assert.Null(await client.Ask("query { getProject(project_id: \"p-1\") { project_id } }", throwOnError: false));
        }
    }
}
