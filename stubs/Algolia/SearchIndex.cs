// Stand-in for Algolia's .NET search client (Algolia.Search): one index, searched over Algolia's REST query route.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Algolia.Search.Models.Search;
using Newtonsoft.Json;
using Stubs.Servers;

namespace Algolia.Search.Clients
{
    public class SearchIndex
    {
        private readonly HttpClient _httpClient;

        public string IndexName { get; }

        internal SearchIndex(HttpClient httpClient, string indexName)
        {
            _httpClient = httpClient;
            IndexName = indexName;
        }

        public async Task<SearchResponse<T>> SearchAsync<T>(Query query, object requestOptions = null, CancellationToken ct = default) where T : class
        {
            var body = JsonConvert.SerializeObject(query, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            var backend = BackendAddress.Url ?? throw new HttpRequestException("No search service is reachable: the backend stand-in is not running");
            // No application id or API key is sent and requestOptions is ignored; the real client
            // sends both and throws AlgoliaApiException on an error status.
            using var response = await _httpClient.PostAsync(new Uri(backend, $"/1/indexes/{Uri.EscapeDataString(IndexName)}/query"), content, ct);
            var json = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Search in {IndexName} failed ({(int)response.StatusCode}): {json}");
            }
            return JsonConvert.DeserializeObject<SearchResponse<T>>(json);
        }
    }
}
