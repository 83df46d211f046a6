// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): the public RMP API — incidents and maintenances,
// sign-in request tokens, event tracking and Mixpanel tracking — kept from what it is sent. The operators' side (posting
// incidents and maintenances) and the web sign-in (filling a request token with the user's tokens) reach it through
// mutations the studio does not send itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    /// <summary>
    /// Keeps incidents, maintenances and request tokens in memory for the life of the object and
    /// hands each one out as a deep clone, so a caller's edits never reach what is stored. A
    /// request token starts with only its ids and times; signInRequestToken later adds the user's
    /// names and three random 64-character hex tokens, and fails with Not found for an unknown
    /// request_id. The tracking mutations answer true after storing copies of the events, but
    /// trackEvents answers false when its events list is missing or empty.
    /// </summary>
    public sealed class PublicApiBackend : IBackendOperations
    {
        private readonly List<JObject> _incidents = new List<JObject>();
        private readonly List<JObject> _maintenances = new List<JObject>();
        private readonly Dictionary<string, JObject> _requestTokens = new Dictionary<string, JObject>();

        /// <summary>Events received by trackEvents, each with its batch's client_id.</summary>
        public List<JObject> TrackedEvents { get; } = new List<JObject>();

        /// <summary>Events received by trackInMixpanel, their properties parsed.</summary>
        public List<JObject> MixpanelEvents { get; } = new List<JObject>();

        public void Register(BackendServer server)
        {
            server.Query("listIncidents", _ => new JArray(_incidents.Select(i => i.DeepClone())));
            server.Query("listMaintenances", _ => new JArray(_maintenances.Select(m => m.DeepClone())));
            server.Mutation("createRequestToken", CreateRequestToken);
            server.Mutation("trackEvents", TrackEvents);
            server.Mutation("trackInMixpanel", TrackInMixpanel);

            server.Mutation("createIncident", request => Post(_incidents, request));
            server.Mutation("createMaintenance", request => Post(_maintenances, request));
            server.Mutation("signInRequestToken", SignInRequestToken);

            server.Subscription("onTokenChange", "signInRequestToken");
            server.Subscription("onIncidentEvents", "createIncident");
            server.Subscription("onMaintenanceEvents", "createMaintenance");
        }

        private JToken CreateRequestToken(FieldRequest request)
        {
            var now = Now();
            var token = new JObject
            {
                ["request_id"] = Guid.NewGuid().ToString(),
                ["client_id"] = request.RequireString("client_id"),
                ["created_at"] = now,
                ["last_modified"] = now
            };
            _requestTokens[(string)token["request_id"]] = token;
            return token;
        }

        private JToken SignInRequestToken(FieldRequest request)
        {
            var requestId = request.RequireString("request_id");
            if (!_requestTokens.TryGetValue(requestId, out var token))
                throw new BackendException("Not found", $"request token {requestId}");

            token["username"] = request.RequireString("username");
            token["email"] = request.Argument("email")?.ToString();
            token["given_name"] = request.Argument("given_name")?.ToString();
            token["family_name"] = request.Argument("family_name")?.ToString();
            token["access_token"] = NewToken();
            token["id_token"] = NewToken();
            token["refresh_token"] = NewToken();
            token["last_modified"] = Now();
            return token.DeepClone();
        }

        private JToken TrackEvents(FieldRequest request)
        {
            var input = request.Argument("input") as JObject ?? throw new BackendException("Validation error", "'input' is required by trackEvents");
            var events = input["events"] as JArray;
            if (events == null || events.Count == 0)
                return false;

            foreach (var item in events.OfType<JObject>())
            {
                request.RequireString("event_name", item);
                var tracked = (JObject)item.DeepClone();
                tracked["client_id"] = input["client_id"]?.DeepClone();
                TrackedEvents.Add(tracked);
            }

            return true;
        }

        private JToken TrackInMixpanel(FieldRequest request)
        {
            var input = request.Argument("input") as JObject ?? throw new BackendException("Validation error", "'input' is required by trackInMixpanel");
            var tracked = new JObject
            {
                ["distinct_id"] = request.RequireString("distinct_id", input),
                ["client_id"] = input["client_id"]?.DeepClone(),
                ["event_name"] = request.RequireString("event_name", input),
                ["event_properties"] = ParseProperties(input["event_properties"]),
                ["is_lpm"] = input["is_lpm"]?.DeepClone()
            };
            MixpanelEvents.Add(tracked);
            return true;
        }

        private static JToken Post(List<JObject> list, FieldRequest request)
        {
            var input = request.Argument("input") as JObject ?? throw new BackendException("Validation error", $"'input' is required by {request.Name}");
            request.RequireString("title", input);
            var item = (JObject)input.DeepClone();
            var now = Now();
            item["id"] = Guid.NewGuid().ToString();
            item["created_at"] = now;
            item["last_modified"] = now;
            list.Add(item);
            return item.DeepClone();
        }

        private static JToken ParseProperties(JToken properties)
        {
            if (properties == null || properties.Type != JTokenType.String)
                return properties?.DeepClone() ?? new JObject();

            try
            {
                return JToken.Parse((string)properties);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                throw new BackendException("Validation error", "event_properties is not JSON");
            }
        }

        private static string Now() => DateTime.UtcNow.ToString("o");

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    }
}
