/*
 * Runs one Algolia search per call. The index is picked by library type and sorting, and the
 * filter dictionary is turned into facet filters, with a team restriction added for team-library
 * searches. A fixed page size and facet list are always requested. The response is wrapped in
 * LibrarySearchResults, which maps each hit to view data and keeps the paging numbers and the
 * facet counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using Algolia.Search.Models.Search;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using TeamSearch;
using TeamSearch.models;

namespace JalvorixSession
{
    /// <summary>
    /// Searches the motion-library index (or the team-library index, limited to the team's purchases) with a text
    /// query, facet filters, a sorting (each sorting is a replica index) and pages.
    /// </summary>
    public class MotionLibrarySearch
    {
        public const int RESULTS_PER_PAGE = 20;
        /// <summary>
        /// Facet holding the team ids of an asset; TeamLibrary searches filter on it.
        /// </summary>
        public const string TEAM_FACET = "team_ids";

        /// <summary>
        /// Requested on every search so the response counts hits per value for each of these six
        /// attributes.
        /// </summary>
        public static readonly string[] Facets =
        {
            "categories", "sub_categories", "price_category", "organization", "is_looping", "actor_gender"
        };

        private readonly SearchClient _searchClient;

        public MotionLibrarySearch(SearchClient searchClient)
        {
            _searchClient = searchClient;
        }

        public static string GetIndexName(LibraryType libraryType, LibraryResultsSorting sorting)
        {
            var indexName = libraryType == LibraryType.TeamLibrary ? "team_library" : "motion_library";
            // A TeamLibrary search with a non-default sorting S goes to "team_library_S"; the
            // default sorting uses the base index.
            return sorting == LibraryResultsSorting.Default ? indexName : $"{indexName}_{sorting}";
        }

        public async Task<LibrarySearchResults> SearchAsync(string query, int page, Dictionary<string, List<string>> filters,
            LibraryType libraryType, LibraryResultsSorting sorting, TeamId teamId)
        {
            // Each filter key with values becomes one group of "key:value" strings; Algolia ORs
            // the strings within a group and ANDs the groups, and empty lists are dropped.
            var facetFilters = (filters ?? new Dictionary<string, List<string>>())
                .Where(filter => filter.Value.Count > 0)
                .Select(filter => filter.Value.Select(value => $"{filter.Key}:{value}"))
                .ToList();
            if (libraryType == LibraryType.TeamLibrary)
            {
                // The team restriction is its own group, so it narrows whatever the other filters
                // match.
                facetFilters.Add(new[] { $"{TEAM_FACET}:{teamId}" });
            }

            // Page counts from zero and holds at most RESULTS_PER_PAGE hits; a null query searches
            // with empty text.
            var response = await _searchClient.InitIndex(GetIndexName(libraryType, sorting)).SearchAsync<MotionLibraryAssetHit>(new Query(query ?? "")
            {
                Page = page,
                HitsPerPage = RESULTS_PER_PAGE,
                Facets = Facets,
                FacetFilters = facetFilters
            });
            return new LibrarySearchResults(response);
        }

        public class LibrarySearchResults
        {
            public List<MotionLibraryAssetViewData> assets { get; }
            public int totalResults { get; }
            public int page { get; }
            public int pagesCount { get; }
            public int resultsPerPage { get; }
            public Dictionary<string, Dictionary<string, long>> facets { get; }

            public LibrarySearchResults(SearchResponse<MotionLibraryAssetHit> response)
            {
                assets = response.Hits.Select(hit => new MotionLibraryAssetViewData(hit)).ToList();
                totalResults = response.NbHits;
                page = response.Page;
                pagesCount = response.NbPages;
                resultsPerPage = response.HitsPerPage;
                // A missing facet map becomes empty so callers such as LoadFacets can iterate it.
                facets = response.Facets ?? new Dictionary<string, Dictionary<string, long>>();
            }
        }
    }
}
