/*
 * Runs the search results view of a motion library by connecting the search bar, faceted filter
 * panel, pagination and sorting controls to a search controller, then showing that controller's
 * results in the UI. Awake binds the tile and filter managers to local lists and subscribes to the
 * child controls' events. Initialize must then run: it attaches the search controller once, links
 * the result list to it, starts the first search with the saved sort order, and rebuilds the facet
 * list. The controller's events then update the title, search text, pagination, scroll position
 * and busy flag that bound views read. Text searches are not run here; they are forwarded through
 * onTextSearchRequested.
 */
#nullable enable

using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.DashboardView.UI;
using Studio2.Scripts.Views.DashboardView.UI.DashboardPlayer;
using Studio2.Scripts.Views.LibraryView;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter;
using Studio2.Scripts.Views.MotionLibrary.Pagination;
using TeamSearch;
using TeamSearch.models;
using UnityEngine;
using UnityEngine.UI;


namespace Studio2.Scripts.Views.LibraryView.Search
{
    public class LibraryUISearchResultsManager : SerializedPropertyBase, IHasTilesManager
    {
        [SerializeField] private MotionLibraryTilesManager searchResultsTileManager;
        [SerializeField] private MotionLibrarySearchBarUiController searchBarController;
        [SerializeField] private FacetedFiltersManager facetedFiltersManager;
        [SerializeField] private PaginationController paginationController;
        [SerializeField] private ScrollRect resultsScrollRect;
        [SerializeField] private SortingController _sortingController;
        [Studio2.Scripts.DependencyInjection.StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        protected IMotionLibraryManager? motionLibraryManager;
        
        [Studio2.Scripts.DependencyInjection.StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected IStudioMixPanelTrackingManager? mixPanelTrackingManager;
        
        /// <summary>
        /// Shown by the filter manager. Cleared and rebuilt from the library manager's facets on
        /// every Initialize call.
        /// </summary>
        private readonly EventList<FacetedFilter> MotionLibrarySearchFacets = new EventList<FacetedFilter>();

        /// <summary>
        /// Bound to the tile manager in Awake, but holds nothing until Initialize links it to the
        /// search controller's result list.
        /// </summary>
        private readonly LinkedEventList<MotionLibraryAssetViewData> SearchResults =
            new LinkedEventList<MotionLibraryAssetViewData>();

        /// <summary>
        /// Set by the first Initialize call and kept afterwards, so a different controller passed
        /// later is ignored. The handlers that dereference it with ! assume Initialize has already
        /// run.
        /// </summary>
        private MotionLibrarySearchController? _librarySearchController;

        private LibraryType _libraryType;
        private DashboardPanelsEnum _dashboardPanel;

        private Serilog.ILogger? _logger;
        /// <summary>
        /// Starts true, so views show a busy state until the first results update clears it.
        /// </summary>
        public bool IsSearchOngoing { get; private set; } = true;
        public bool IsZeroResultsSearch => SearchResultsCount == 0;
        public bool AnyFiltersSelected => _librarySearchController != null &&
                                          _librarySearchController.AnyFiltersSelected();
        public bool IsTeamLibrarySearch => _librarySearchController != null && _librarySearchController.IsTeamLibrarySearch();
        /// <summary>
        /// Falls back to 0 before a controller is attached, which also makes IsZeroResultsSearch
        /// true at that point.
        /// </summary>
        public int SearchResultsCount => _librarySearchController?.GetCurrentSearchResultsCount() ?? 0;
        public string AvailableAssetsCount => UiUtilities.SingularPluralCountText(SearchResultsCount, "asset");
        /// <summary>
        /// Rewritten by UpdateSearchResultsTitle on every results update.
        /// </summary>
        public string SearchTerm { get; private set; }
        public string NoResultsTitle => IsTeamLibrarySearch ? 
            "Your team doesn't have any assets yet" : 
            "No results found matching your search.";
        public string NoResultsDescription => IsTeamLibrarySearch ? 
            "Purchase assets in Motion Library to get started" : 
            "Try using fewer filters and/or another text search.";

        /// <summary>
        /// Forwards search bar submissions unchanged. The subscriber decides how to run the text
        /// search.
        /// </summary>
        public event EventHandler<SearchBarEventArgs>? onTextSearchRequested;

        public event EventHandler? onGoBack;


        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LibraryUISearchResultsManager>().WithUnityContext(this);
            searchResultsTileManager.SetDataSource(SearchResults);
            facetedFiltersManager.SetDataSource(MotionLibrarySearchFacets);
            // Every subscription made here is removed in OnDestroy, so the two lists must be kept
            // in step.
            searchBarController.onSearchRequested += SearchBarController_onSearchRequested;
            
            facetedFiltersManager.onFacetedFilterToggled += FacetedFiltersManager_onFacetedFilterToggled;

            paginationController.onPageMoveRequest += PaginationController_onPageMoveRequest;
            
            _sortingController.onSortingOptionChanged += _sortingController_onSortingOptionChanged;
        }

        private void OnDestroy()
        {
            searchBarController.onSearchRequested -= SearchBarController_onSearchRequested;
            facetedFiltersManager.onFacetedFilterToggled -= FacetedFiltersManager_onFacetedFilterToggled;
            paginationController.onPageMoveRequest -= PaginationController_onPageMoveRequest;
            _sortingController.onSortingOptionChanged -= _sortingController_onSortingOptionChanged;
            
            // The controller subscriptions exist only if Initialize attached a controller.
            if (_librarySearchController != null)
            {
                _librarySearchController.onSearchRequested -= LibrarySearchController_onSearchRequested;
                _librarySearchController.onSearchResultsUpdated -= LibrarySearchController_onSearchResultsUpdated;
                _librarySearchController.onFiltersUpdated -= LibrarySearchController_onFiltersUpdated;
            }
        }

        /// <summary>
        /// The sorting control is reinitialized on every call with the saved option for this panel
        /// and the three allowed sort types. Controller wiring and the initial search happen only
        /// on the first call. Facets are rebuilt on every call, then bound views are refreshed.
        /// </summary>
        public async Task Initialize(LibraryType libraryType, MotionLibrarySearchController librarySearchController)
        {
            _libraryType = libraryType;
            _dashboardPanel = LibraryUiManager.LibraryTypeToDashboardPanel(_libraryType);

            _sortingController.Initialize(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_dashboardPanel),
                new System.Collections.Generic.List<SortingTypes>()
                {
                    SortingTypes.ByCreatedDate,
                    SortingTypes.ByPrice,
                    SortingTypes.ByName
                });

            if (_librarySearchController == null) //Only register the search controller once, if it hasn't yet been registered.
            {
                _librarySearchController = librarySearchController;

                //We set a reference here, rather than registering and doing updates - 
                //due to the multi-view aspect of the search widget (search + explore), the SearchResults list would have to be of shared scope and persist between them.
                //With a reference being used here it is much easier to link the list lifecycle to this UI manager.
                SearchResults.LinkTo(_librarySearchController.searchResults);

                librarySearchController.onSearchRequested +=
                    LibrarySearchController_onSearchRequested;
                librarySearchController.onSearchResultsUpdated +=
                    LibrarySearchController_onSearchResultsUpdated;
                librarySearchController.onFiltersUpdated += LibrarySearchController_onFiltersUpdated;

                // Subscriptions are made before this await, so results events raised by the
                // initial search reach this manager.
                await librarySearchController.InitializeSearch(GetSearchSorting());
            }

            MotionLibrarySearchFacets.Clear();
            // Each category key becomes one FacetedFilter, and its facet values are looked up
            // again by that key.
            foreach (var filterCategory in motionLibraryManager!.GetSearchFacets().Keys)
            {

                MotionLibrarySearchFacets.Add(new FacetedFilter(filterCategory,
                    motionLibraryManager!.GetSearchFacets()[filterCategory]));
            }

            // Refreshes bound views after the facet list and sorting have changed.
            RaiseOnValueChanged();
        }

        private void SearchBarController_onSearchRequested(object sender, SearchBarEventArgs args)
        {
            onTextSearchRequested?.Invoke(sender, args);
        }

        /// <summary>
        /// The filter parameter is changed before the try block, so only the repeated search and
        /// the tracking call are covered by the error popup. Tracking runs only after the search
        /// completes without throwing.
        /// </summary>
        private async void FacetedFiltersManager_onFacetedFilterToggled(object sender,
            FacetedFilterToggleRequestArgs args)
        {
            _librarySearchController!.UpdateFilterFacetParameter(args.motionLibraryFacetParameter, args.isEnabled);
            
            try
            {
                await _librarySearchController!.RepeatSearchWithFilters();
                
                mixPanelTrackingManager!.TrackLibrarySearchFilterToggled(
                    args.isEnabled, 
                    args.motionLibraryFacetParameter.GetFilterCategoryName(), 
                    args.filterViewElement.FilterName,
                    _libraryType);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_FACETED_FILTER_TOGGLE_FAILED, e, this.transform);
            }
        }

        /// <summary>
        /// The page move is not wrapped in try/catch. Scrolling to the top and tracking happen only
        /// after the move finishes.
        /// </summary>
        private async void PaginationController_onPageMoveRequest(object sender, int pageDelta)
        {
            await _librarySearchController!.MovePage(pageDelta);
            ScrollToTop();
            
            mixPanelTrackingManager!.TrackGenericEvent(GenericMixpanelEvents.SEARCH_PAGE_CHANGED);
        }
        
        private async void _sortingController_onSortingOptionChanged(object sender, SortingOption sortingOption)
        {
            // Saved before searching because GetSearchSorting reads the option back from player
            // prefs rather than from the argument.
            StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.SaveSortingOption(_dashboardPanel, sortingOption);
            try
            {
                await _librarySearchController.SetSortingType(GetSearchSorting());
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_SEARCH_FAILED, e);
            }
        }

        /// <summary>
        /// Raised by the controller when any search starts, whether it came from text, filters,
        /// paging or sorting, so views can show a busy state.
        /// </summary>
        private void LibrarySearchController_onSearchRequested(object sender, EventArgs e)
        {
            SetIsSearchOngoing(true);
        }

        private void LibrarySearchController_onSearchResultsUpdated(object sender,
            SearchResultsReturnedArgs args)
        {
            UpdateSearchResultsTitle(args.searchInput);
            // A null input or query clears the bar. Setting the text this way does not start
            // another search.
            searchBarController.SetSearchBarText(args.searchInput?.query ?? "");

            // Pagination keeps its previous state when an update arrives without pagination data.
            if (args.paginationState != null)
            {
                paginationController.UpdatePaginationState(args.paginationState, args.resultsCount);
            }
            
            ScrollToTop();

            SetIsSearchOngoing(false);
        }

        private void LibrarySearchController_onFiltersUpdated(object sender, FiltersUpdatedArgs args)
        {
            // Filter updates for a different library type are ignored, so this panel's checkboxes
            // only reflect its own search.
            if (args.libraryType == _libraryType)
            {
                facetedFiltersManager.UpdateActiveFilters(args.filters, args.collapseFacet);
            }
        }

        public MotionLibraryTilesManager GetTilesManager()
        {
            return searchResultsTileManager;
        }

        public void ResetSearchText()
        {
            searchBarController.ResetSearchText();
        }
        
        public void ScrollToTop()
        {
            AsyncThread.RunOnMainThread(() =>
            {
                // Setting the normalized position to 1 moves the view to the top. It is posted to
                // the main thread because callers may run after an await.
                resultsScrollRect.verticalNormalizedPosition = 1f;//when using Unity to scroll down, this equals to 0
            });
        }

        private void SetIsSearchOngoing(bool isSearchOngoing)
        {
            IsSearchOngoing = isSearchOngoing;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Example traces: query "walk" gives the title "walk" wrapped in quotes. With no query and
        /// a single filter key holding one value, the title becomes "NiceCategory: DisplayName "
        /// (note the trailing space), or the raw value if no parameter matches. Any other case
        /// keeps "Search results".
        /// </summary>
        private void UpdateSearchResultsTitle(SearchFilterInput? searchFilterInput)
        {
            SearchTerm = "Search results";
            if (searchFilterInput is null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(searchFilterInput.query))
            {
                SearchTerm = $"\"{searchFilterInput.query}\"";
                return;
            }

            //if the search input isn't just a text query, write an appropriate label.
            if (searchFilterInput.filters?.Count == 1)
            {
                var firstFilter = searchFilterInput.filters.ElementAt(0);
                if (firstFilter.Value.Count == 1)
                {
                    IMotionLibrarySearchParameter parameter =
                        motionLibraryManager!.GetSearchParameter(firstFilter.Key, firstFilter.Value[0]);
                    if (parameter == null)
                    {
                        SearchTerm = firstFilter.Value[0];
                        return;
                    }
                    var category = parameter.GetFilterCategoryName();
                    // Falls back to the raw category name when no display name is mapped for it.
                    var niceName = FacetedFilter.filterNameToNiceName.ContainsKey(category) ? FacetedFilter.filterNameToNiceName[category] : category;
                    SearchTerm = $"{niceName}: {parameter.GetFilterParameterDisplayName()} ";
                }
            }
        }

        private LibraryResultsSorting GetSearchSorting()
        {
            var sortingOption = StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_dashboardPanel);

            // Example: ByPrice with isDescending true gives PriceDescending. Any sort type not
            // listed here falls through to name sorting.
            switch (sortingOption.sortingType)
            {
                case SortingTypes.ByCreatedDate:
                    return sortingOption.isDescending ? LibraryResultsSorting.DateCreatedDescending : LibraryResultsSorting.DateCreatedAscending;
                case SortingTypes.ByPrice:
                    return sortingOption.isDescending ? LibraryResultsSorting.PriceDescending : LibraryResultsSorting.PriceAscending;
                case SortingTypes.ByName:
                default:
                    return sortingOption.isDescending ? LibraryResultsSorting.NameDescending : LibraryResultsSorting.NameAscending;
            }
        }

        public void GoToMotionLibrary()
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.MotionLibrary);
        }
        
        /// <summary>
        /// The filters collapse only after the cleared search finishes. This call has no error
        /// handling.
        /// </summary>
        public async void ClearAllFilters()
        {
            await _librarySearchController!.RepeatLastSearchAndClearFilters();
            this.ScrollToTop();
            this.facetedFiltersManager.CollapseAllFilters();
        }

        /// <summary>
        /// Leaves navigation to the subscriber; this manager itself does not change panels here.
        /// </summary>
        public void GoBack()
        {
            onGoBack?.Invoke(this, EventArgs.Empty);
        }
    }
}
