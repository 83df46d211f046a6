// Stand-in for Algolia's .NET search client (Algolia.Search): the client that opens indices. Algolia is not reachable
// here: queries go to Algolia's REST query route on the backend stand-in (Stubs.Servers.BackendAddress), which searches
// the motion-library assets it holds.
using System;
using System.Net.Http;
using Stubs.Servers;

namespace Algolia.Search.Clients
{
    public class SearchClient : IDisposable
    {
        private readonly HttpClient _httpClient;

        public SearchClient(SearchConfig config)
        {
            _httpClient = new HttpClient();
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
