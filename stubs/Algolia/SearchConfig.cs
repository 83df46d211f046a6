// Stand-in for Algolia's .NET search client (Algolia.Search): client configuration.
namespace Algolia.Search.Clients
{
    public class SearchConfig
    {
        public string AppId { get; }
        public string ApiKey { get; }

        public SearchConfig(string applicationId, string apiKey)
        {
            AppId = applicationId;
            ApiKey = apiKey;
        }
    }
}
