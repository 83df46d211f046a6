// Stand-in for Algolia's .NET search client (Algolia.Search): client configuration with custom hosts.
using System.Collections.Generic;

namespace Algolia.Search.Clients
{
    public class SearchConfig
    {
        public string AppId { get; }
        public string ApiKey { get; }

        /// <summary>The hosts to send queries to ("http://host:port"); the stand-in needs one.</summary>
        public List<string> CustomHosts { get; set; } = new List<string>();

        public SearchConfig(string applicationId, string apiKey)
        {
            AppId = applicationId;
            ApiKey = apiKey;
        }
    }
}
