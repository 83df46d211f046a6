// Stand-in for Algolia's .NET search client (Algolia.Search): the search query model.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Algolia.Search.Models.Search
{
    public class Query
    {
        public Query(string searchQuery = null)
        {
            SearchQuery = searchQuery;
        }

        [JsonProperty("query")]
        public string SearchQuery { get; set; }

        [JsonProperty("page")]
        public int? Page { get; set; }

        [JsonProperty("hitsPerPage")]
        public int? HitsPerPage { get; set; }

        [JsonProperty("facets")]
        public IEnumerable<string> Facets { get; set; }

        /// <summary>Outer list: all must match (AND); inner list: any may match (OR); each item "attribute:value".</summary>
        [JsonProperty("facetFilters")]
        public IEnumerable<IEnumerable<string>> FacetFilters { get; set; }
    }
}
