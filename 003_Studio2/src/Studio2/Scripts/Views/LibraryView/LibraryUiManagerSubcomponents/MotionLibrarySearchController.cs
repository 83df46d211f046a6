/*
 * Holds one library's query, facet filters and sorting, and runs searches through the library
 * manager. Each public search method updates part of that state and runs a search from page 0,
 * except MovePage, which moves relative to the last results. onSearchRequested fires before each
 * request. If the response is still the newest, the results list is replaced and
 * onSearchResultsUpdated reports the query, filters, page and total. Filter edits raise
 * onFiltersUpdated with a copy of the filters but start no search; RepeatSearchWithFilters applies
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio2.Scripts.Managers.MotionLibrary.SearchState.RequestState;
using TeamSearch;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    /// <summary>
    /// The search state of one library (Motion Library or Team Library): text, facet filters, sorting and page. Each
    /// search fills <see cref="searchResults"/> with the page's assets; a search overtaken by a newer one is dropped.
    /// </summary>
    public class MotionLibrarySearchController
    {
        public event EventHandler onSearchRequested;
        public event EventHandler<SearchResultsReturnedArgs> onSearchResultsUpdated;
        public event EventHandler<FiltersUpdatedArgs> onFiltersUpdated;

        public EventList<MotionLibraryAssetViewData> searchResults { get; } = new EventList<MotionLibraryAssetViewData>();

        private readonly IMotionLibraryManager _motionLibraryManager;
        private readonly LibraryType _libraryType;
        /// <summary>
        /// Maps a category name to its enabled values; a category is present only while it has at
        /// least one value.
        /// </summary>
        private readonly Dictionary<string, List<string>> _filters = new Dictionary<string, List<string>>();
        private string _query = "";
        private LibraryResultsSorting _sorting = LibraryResultsSorting.Default;
        private MotionLibrarySearch.LibrarySearchResults _lastResults;
        /// <summary>
        /// Raised at the start of every search. A response counts only if no later search began
        /// while it was awaited.
        /// </summary>
        private int _searchCount;

        public MotionLibrarySearchController(IMotionLibraryManager motionLibraryManager, LibraryType libraryType)
        {
            _motionLibraryManager = motionLibraryManager;
            _libraryType = libraryType;
        }

        public Task InitializeSearch(LibraryResultsSorting sorting)
        {
            _sorting = sorting;
            return Search(0);
        }

        public Task SearchForText(string query)
        {
            // A null query is stored as an empty string.
            _query = query ?? "";
            return Search(0);
        }

        public Task RepeatSearchWithFilters()
        {
            return Search(0);
        }

        public Task MovePage(int pageDelta)
        {
            // Example with 5 pages and the last results on page 3: a delta of +4 clamps to page 4,
            // and −10 clamps to page 0. Before any results, page and count default to 0 and 1, so
            // every move lands on page 0.
            var lastPage = Math.Max((_lastResults?.pagesCount ?? 1) - 1, 0);
            return Search(Math.Clamp((_lastResults?.page ?? 0) + pageDelta, 0, lastPage));
        }

        public Task SetSortingType(LibraryResultsSorting sorting)
        {
            _sorting = sorting;
            return Search(0);
        }

        public Task RepeatLastSearchAndClearFilters()
        {
            _filters.Clear();
            // Listeners get the emptied filters with collapseFacet set, before the search starts.
            onFiltersUpdated?.Invoke(this, new FiltersUpdatedArgs(_libraryType, CopyFilters(), true));
            return Search(0);
        }

        public void UpdateFilterFacetParameter(IMotionLibrarySearchParameter parameter, bool isEnabled)
        {
            var category = parameter.GetFilterCategoryName();
            var value = parameter.GetFilterParameterName();
            if (!_filters.TryGetValue(category, out var values))
            {
                values = new List<string>();
                _filters[category] = values;
            }

            // Enabling a value twice keeps one copy. Disabling a value that was never enabled
            // leaves the filters as they were, because the empty list just created is removed
            // again below.
            if (isEnabled && !values.Contains(value))
            {
                values.Add(value);
            }
            else if (!isEnabled)
            {
                values.Remove(value);
            }

            if (values.Count == 0)
            {
                _filters.Remove(category);
            }
            onFiltersUpdated?.Invoke(this, new FiltersUpdatedArgs(_libraryType, CopyFilters(), false));
        }

        public bool AnyFiltersSelected() => _filters.Count > 0;

        public bool IsTeamLibrarySearch() => _libraryType == LibraryType.TeamLibrary;

        public int GetCurrentSearchResultsCount() => _lastResults?.totalResults ?? 0;

        private async Task Search(int page)
        {
            var searchNumber = ++_searchCount;
            // Copying the filters keeps later edits from changing a request in flight or the input
            // reported with its results.
            var input = new SearchFilterInput(_query, CopyFilters());
            onSearchRequested?.Invoke(this, EventArgs.Empty);

            // An empty filter set is sent as null.
            var results = await _motionLibraryManager.SearchMotionLibraryAsync(input.query, page,
                input.filters.Count > 0 ? input.filters : null, _libraryType, _sorting);
            // Example: searches 1 and 2 start and search 2 answers first and is shown. When search
            // 1 answers, _searchCount is 2, so its results are dropped.
            if (searchNumber != _searchCount)
            {
                return;
            }

            _lastResults = results;
            searchResults.Clear();
            searchResults.AddRange(results.assets);
            onSearchResultsUpdated?.Invoke(this, new SearchResultsReturnedArgs(input,
                new PaginationState(results.page, results.resultsPerPage), results.totalResults));
        }

        private Dictionary<string, List<string>> CopyFilters()
        {
            // Each value list is copied too, so holders of the copy cannot alter _filters.
            return _filters.ToDictionary(filter => filter.Key, filter => filter.Value.ToList());
        }
    }
}
