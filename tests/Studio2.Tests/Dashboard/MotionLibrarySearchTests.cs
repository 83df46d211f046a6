/*
 * Exercises motion library search against an in-process team backend seeded with 23 assets: 22
 * salsa steps and one free Jump. Three tests drive MotionLibrarySearchController directly for
 * paging, facets and sorting. One test builds the whole library screen by hand from inactive parts
 * and reads what it spawns. That test wires tiles, facets, suggested tags, search bar, sorting,
 * pagination and results manager by field name, then activates everything. The assertions rely on
 * pages of 20 results, as the texts "1-20 of 22" and "21-22 of 22" show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.DashboardView.UI;
using Studio2.Scripts.Views.LibraryView;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.MotionLibrary.Pagination;
using Studio2.Scripts.Views.MotionLibrary.SuggestedSearchTags;
using Studio2.Scripts.UI.Tags;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using TeamSearch;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class MotionLibrarySearchTests
    {
        /// <summary>
        /// Builds the shared catalogue. Names run from "Salsa step 00" to "Salsa step 21" because
        /// of the two-digit format. Prices run from 10 to 31. Even indices are tagged Dance and odd
        /// indices Party, which gives 11 assets of each. The backend is returned signed in, and the
        /// caller disposes it with using.
        /// </summary>
        private static async Task<TeamBackendFixture> StartWithCatalogue()
        {
            var backend = new TeamBackendFixture();
            backend.Library.AddOrganization("org-1", "Mocap House");
            for (var i = 0; i < 22; i++)
            {
                backend.Library.AddMotionAsset($"salsa-{i}", $"Salsa step {i:00}", "org-1", "Standard", 10 + i,
                    new DateTime(2024, 1, 1).AddDays(i), new[] { i % 2 == 0 ? "Dance" : "Party" });
            }
            // Jump costs 0 and every salsa step costs at least 10, so a price-ascending sort puts
            // Jump first.
            backend.Library.AddMotionAsset("jump-1", "Jump", "org-1", "Free", 0, new DateTime(2024, 3, 1), new[] { "Sports" });
            await backend.SignIn();
            return backend;
        }

        // B6: a word lists the matching assets page by page and the pagination text follows, as the results panel wires
        // them; a word nothing matches shows no range.
        [Fact]
        public async Task SearchingAWordPagesThroughTheMatchingAssets()
        {
            using var backend = await StartWithCatalogue();
            // The controller is used without any UI, on the runtime's motion library manager.
            var search = new MotionLibrarySearchController(StudioRuntimeUnity.motionLibraryManager, LibraryType.MotionLibrary);
            var paginationObject = UnityHost.NewInactive("Pagination");
            var pagination = paginationObject.AddComponent<PaginationController>();
            paginationObject.SetActive(true);
            // The results event feeds the pagination in the same way the results panel wires it.
            search.onSearchResultsUpdated += (_, args) => pagination.UpdatePaginationState(args.paginationState, args.resultsCount);
            var pageMoves = new List<Task>();
            // An event handler cannot await, so each page move's task is collected and awaited
            // after the click.
            pagination.onPageMoveRequest += (_, delta) => pageMoves.Add(search.MovePage(delta));

            // "salsa" matches all 22 steps, so the first page shows 20 of them.
            await search.SearchForText("salsa");
            Assert.Equal("Showing results 1-20 of 22", pagination.PaginationText);
            Assert.All(search.searchResults, asset => Assert.StartsWith("Salsa", asset.name));
            Assert.True(pagination.HasNextPage);
            Assert.False(pagination.HasPreviousPage);

            pagination.GoToNextPage();
            // Awaiting the moves makes sure the second page has arrived before the pagination text
            // is read.
            await Task.WhenAll(pageMoves);
            // The second page holds the remaining 22 - 20 = 2 results.
            Assert.Equal("Showing results 21-22 of 22", pagination.PaginationText);
            Assert.Equal(2, search.searchResults.Count);
            Assert.False(pagination.HasNextPage);
            Assert.True(pagination.HasPreviousPage);

            await search.SearchForText("tango");
            // With no matches the range reads 0-0 rather than 1-0.
            Assert.Equal("Showing results 0-0 of 0", pagination.PaginationText);
            Assert.False(pagination.HasNextPage);

            UnityEngine.Object.DestroyImmediate(paginationObject);
        }

        // B6: the motion library's screen, hosted once the team is loaded, sets its results panel up: the first page of the
        // catalogue with its facets, paged by the pagination; the catalogue's categories are suggested tags. Typed text
        // (Enter) and a clicked tag are searched, each showing its results, title and range.
        [Fact]
        public async Task TypedTextAndASuggestedTagAreSearchedAndShownInTheResultsPanel()
        {
            using var backend = await StartWithCatalogue();
            // The extra asset raises the catalogue to 22 + 1 + 1 = 24, and it is the only asset
            // whose name matches "walk".
            backend.Library.AddMotionAsset("walk-1", "Walk cycle", "org-1", "Free", 0, new DateTime(2024, 4, 1), new[] { "Locomotion" });
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            var panelObject = UnityHost.NewInactive("MotionLibrary");
            // Creates a child of the panel, adds the component and activates only that child. The
            // panel itself stays inactive until everything is wired.
            T Part<T>(string name) where T : Component
            {
                var part = UnityHost.NewInactive(name, panelObject.transform).AddComponent<T>();
                part.gameObject.SetActive(true);
                return part;
            }
            // The first commit holds no search-tile view; the cart's asset entry shows the same asset (title, price).
            var tilePrefab = new GameObject("AssetTile");
            tilePrefab.AddComponent<CartItemEntry>();
            var tagPrefab = new GameObject("Tag");
            tagPrefab.AddComponent<GenericTagEntry>();
            var checklistElementPrefab = new GameObject("FacetElement");
            checklistElementPrefab.AddComponent<FacetedFilterChecklistElement>();
            var facetPrefab = new GameObject("Facet");
            // The facet prefab nests an elements manager that spawns checklist elements, and the
            // category entry is given that manager.
            var facetElements = UnityHost.NewInactive("Elements", facetPrefab.transform);
            var facetElementsManager = facetElements.AddComponent<FacetedFiltersCategoryElementsManager>();
            UnityHost.SetField(facetElementsManager, "prefabSource", checklistElementPrefab);
            facetElements.SetActive(true);
            UnityHost.SetField(facetPrefab.AddComponent<FacetedFilterCategoryViewEntry>(), "elementsManager", facetElementsManager);

            var tiles = UnityHost.NewInactive("Tiles", panelObject.transform).AddComponent<MotionLibraryTilesManager>();
            UnityHost.SetField(tiles, "prefabSource", tilePrefab);
            var facets = UnityHost.NewInactive("Facets", panelObject.transform).AddComponent<FacetedFiltersManager>();
            UnityHost.SetField(facets, "prefabSource", facetPrefab);
            var tags = UnityHost.NewInactive("SuggestedTags", panelObject.transform).AddComponent<MotionLibrarySuggestedSearchTagsManager>();
            UnityHost.SetField(tags, "prefabSource", tagPrefab);
            var searchBar = UnityHost.NewInactive("SearchBar", panelObject.transform).AddComponent<MotionLibrarySearchBarUiController>();
            var input = Part<TMP_InputField>("SearchInput");
            // Forwarding value changes means that setting input.text also sets the search bar's
            // query.
            input.onValueChanged.AddListener(searchBar.SetQuery);
            UnityHost.SetField(searchBar, "inputField", input);
            var sorting = UnityHost.NewInactive("Sorting", panelObject.transform).AddComponent<SortingController>();
            UnityHost.SetField(sorting, "_sortingTypeDropdown", Part<GenericDropdownField>("SortingDropdown"));
            var pagination = Part<PaginationController>("Pagination");
            var results = UnityHost.NewInactive("SearchResults", panelObject.transform).AddComponent<LibraryUISearchResultsManager>();
            UnityHost.SetField(results, "searchResultsTileManager", tiles);
            UnityHost.SetField(results, "facetedFiltersManager", facets);
            UnityHost.SetField(results, "searchBarController", searchBar);
            UnityHost.SetField(results, "_sortingController", sorting);
            UnityHost.SetField(results, "paginationController", pagination);
            UnityHost.SetField(results, "resultsScrollRect", Part<ScrollRect>("Results"));
            var library = panelObject.AddComponent<LibraryUiManager>();
            UnityHost.SetField(library, "suggestedSearchTags", tags);
            UnityHost.SetField(library, "searchResultsManager", results);
            // Every part is activated first and the panel last, once all references are in place.
            foreach (Transform part in panelObject.transform)
            {
                part.gameObject.SetActive(true);
            }
            panelObject.SetActive(true);
            try
            {
                // Tiles reads the titles of the spawned cart entries, and Tags reads the spawned
                // tag entries. Both are read fresh on each call.
                string[] Tiles() => tiles.GetComponentsInChildren<CartItemEntry>().Select(tile => tile.Title).ToArray();
                GenericTagEntry[] Tags() => tags.GetComponentsInChildren<GenericTagEntry>();
                // The screen opens on the whole catalogue: 20 of the 24 assets, plus the suggested
                // tags.
                RunFramesUntil(() => Tags().Length == 3 && Tiles().Length == 20);
                Assert.Equal("Showing results 1-20 of 24", pagination.PaginationText);
                Assert.Equal(new[] { "Dance", "Party", "Sports" }, Tags().Select(tag => tag.Tag).OrderBy(tag => tag));
                Assert.NotEmpty(facets.GetComponentsInChildren<FacetedFilterCategoryViewEntry>());
                pagination.GoToNextPage();
                // The second page holds the 24 - 20 = 4 remaining assets.
                RunFramesUntil(() => Tiles().Length == 4);
                Assert.Equal("Showing results 21-24 of 24", pagination.PaginationText);

                input.text = "walk";
                // Submitting twice checks that a repeated Enter still leaves a single tile once
                // the search settles.
                input.OnSubmit(null);
                input.OnSubmit(null);
                RunFramesUntil(() => Tiles().Length == 1 && !results.IsSearchOngoing);
                Assert.Equal(new[] { "Walk cycle" }, Tiles());
                // The search term is shown wrapped in quotes.
                Assert.Equal("\"walk\"", results.SearchTerm);
                Assert.Equal("Showing results 1-1 of 1", pagination.PaginationText);
                Assert.Equal(LibraryUiManager.LibraryViews.SearchResults, StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value);

                // Clicking the Dance tag searches for the 11 even-indexed salsa steps, which all
                // fit on one page. The tag's text is also written into the input field.
                Tags().Single(tag => tag.Tag == "Dance").OnClick();
                RunFramesUntil(() => Tiles().Length == 11 && !results.IsSearchOngoing);
                Assert.All(Tiles(), title => Assert.StartsWith("Salsa step", title));
                Assert.Equal("\"Dance\"", results.SearchTerm);
                Assert.Equal("Showing results 1-11 of 11", pagination.PaginationText);
                Assert.Equal("Dance", input.text);
            }
            finally
            {
                foreach (var root in new[] { panelObject, tilePrefab, tagPrefab, facetPrefab, checklistElementPrefab })
                {
                    UnityEngine.Object.DestroyImmediate(root);
                }
            }
        }

        [Fact]
        public async Task AFacetNarrowsTheSearchFromTheFirstPageAndClearingItRestoresAll()
        {
            using var backend = await StartWithCatalogue();
            var search = new MotionLibrarySearchController(StudioRuntimeUnity.motionLibraryManager, LibraryType.MotionLibrary);
            var activeFilters = new List<Dictionary<string, List<string>>>();
            search.onFiltersUpdated += (_, args) => activeFilters.Add(args.filters);
            await search.SearchForText("salsa");
            // The search is moved to the second page before the facet is set, so the filtered
            // search starts from a page other than the first.
            await search.MovePage(1);

            // Selecting the facet only records it; the search runs again when
            // RepeatSearchWithFilters is called.
            search.UpdateFilterFacetParameter(StudioRuntimeUnity.motionLibraryManager.GetSearchParameter("categories", "Dance"), true);
            await search.RepeatSearchWithFilters();

            Assert.True(search.AnyFiltersSelected());
            Assert.Equal(11, search.GetCurrentSearchResultsCount());
            Assert.All(search.searchResults, asset => Assert.Contains("Dance", asset.molibAssetMetaData.categories));
            // The filters event reports the active facets keyed by category. Only the last report
            // is checked.
            Assert.Equal(new[] { "Dance" }, activeFilters.Last()["categories"]);

            // Clearing the facets brings back all 22 salsa matches and reports an empty filter
            // set.
            await search.RepeatLastSearchAndClearFilters();
            Assert.False(search.AnyFiltersSelected());
            Assert.Empty(activeFilters.Last());
            Assert.Equal(22, search.GetCurrentSearchResultsCount());
        }

        [Fact]
        public async Task MovingPastTheLastPageStaysOnIt()
        {
            using var backend = await StartWithCatalogue();
            var search = new MotionLibrarySearchController(StudioRuntimeUnity.motionLibraryManager, LibraryType.MotionLibrary);
            // Setting the sort order on its own fills the results from the whole catalogue, 23
            // assets.
            await search.SetSortingType(LibraryResultsSorting.PriceAscending);
            Assert.Equal("Jump", search.searchResults.First().name);

            // The 23 assets make two pages, 20 and 3. Moving 5 pages forward and then one more
            // still leaves the last page with its 3 results.
            await search.MovePage(5);
            await search.MovePage(1);

            Assert.Equal(3, search.searchResults.Count);
        }
    }
}
