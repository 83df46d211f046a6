// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): one root field of an operation as its handler gets it.
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    public sealed class FieldRequest
    {
        /// <summary>The GraphQL field name, e.g. "listIncidents".</summary>
        public string Name { get; }

        /// <summary>The field's arguments, variables filled in.</summary>
        public JObject Arguments { get; }

        /// <summary>The caller's API key or access token.</summary>
        public string Authorization { get; }

        /// <summary>The host the program addressed (which API), e.g. "rmp-gql-public.corp.example"; null in-process.</summary>
        public string Api { get; }

        public FieldRequest(string name, JObject arguments, string authorization, string api)
        {
            Name = name;
            Arguments = arguments;
            Authorization = authorization;
            Api = api;
        }

        public JToken Argument(string name) => Arguments[name];

        /// <summary>A required string argument (or input field when <paramref name="from"/> is given).</summary>
        public string RequireString(string name, JToken from = null)
        {
            var value = (from ?? Arguments)[name];
            if (value == null || value.Type == JTokenType.Null || string.IsNullOrEmpty(value.ToString()))
                throw new BackendException("Validation error", $"'{name}' is required by {Name}");

            return value.ToString();
        }
    }
}
