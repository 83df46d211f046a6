// Stand-in for Algolia's .NET search client (Algolia.Search): the client that opens indices.
using System;
using System.Linq;
using System.Net.Http;

namespace Algolia.Search.Clients
{
    public class SearchClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly SearchConfig _config;

        public SearchClient(SearchConfig config)
        {
            _config = config;
            _httpClient = new HttpClient { BaseAddress = new Uri(config.CustomHosts.First()) };
            _httpClient.DefaultRequestHeaders.Add("X-Algolia-Application-Id", config.AppId);
            _httpClient.DefaultRequestHeaders.Add("X-Algolia-API-Key", config.ApiKey);
        }

        public SearchIndex InitIndex(string indexName)
        {
            return new SearchIndex(_httpClient, indexName);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
