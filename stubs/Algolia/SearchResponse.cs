// Stand-in for Algolia's .NET search client (Algolia.Search): the search response model.
using System.Collections.Generic;

namespace Algolia.Search.Models.Search
{
    /// <summary>
    /// Lacks fields Algolia's response has, such as processing time.
    /// </summary>
    public class SearchResponse<T> where T : class
    {
        public List<T> Hits { get; set; } = new List<T>();
        public int NbHits { get; set; }
        public int Page { get; set; }
        public int NbPages { get; set; }
        public int HitsPerPage { get; set; }
        public string Query { get; set; }
        public Dictionary<string, Dictionary<string, long>> Facets { get; set; } = new Dictionary<string, Dictionary<string, long>>();
    }
}
