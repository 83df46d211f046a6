// Stand-in for the GraphQL client's request and response types (NuGet GraphQL.Client.Abstractions / GraphQL.Primitives,
// namespace GraphQL), as the program uses them.
using Newtonsoft.Json;

namespace GraphQL
{
    public class GraphQLRequest
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("variables", NullValueHandling = NullValueHandling.Ignore)]
        public object Variables { get; set; }
    }

    public interface IGraphQLResponse
    {
        object Data { get; }
        GraphQLError[] Errors { get; }
    }

    public class GraphQLResponse<T> : IGraphQLResponse
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("errors")]
        public GraphQLError[] Errors { get; set; }

        object IGraphQLResponse.Data => Data;
    }

    public class GraphQLError
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
