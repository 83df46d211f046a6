// Stand-in for GraphQL.Client's Json.NET serializer (NuGet GraphQL.Client.Serializer.Newtonsoft): camel-cased JSON of the
// requests, responses read with the same settings.
using GraphQL.Client.Abstractions.Websocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Abstractions.Websocket
{
    public interface IGraphQLWebsocketJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);
        string Serialize(object value);
        T Deserialize<T>(string json);
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLWebsocketJsonSerializer
    {
        /// <summary>
        /// These settings add no enum converter, unlike GraphQL.Client's defaults, which write
        /// enums in CONSTANT_CASE; here enums serialize as Json.NET's default numbers.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };

        public string SerializeToString(GraphQLRequest request) => Serialize(request);

        public string Serialize(object value) => JsonConvert.SerializeObject(value, JsonSerializerSettings);

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, JsonSerializerSettings);
    }
}
