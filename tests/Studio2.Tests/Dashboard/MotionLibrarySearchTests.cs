using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvorixSession.models;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using Studio2.Scripts.Views.MotionLibrary.Pagination;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using TeamSearch;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class MotionLibrarySearchTests
    {
        private static async Task<TeamBackendFixture> StartWithCatalogue()
        {
            var backend = new TeamBackendFixture();
            backend.Library.AddOrganization("org-1", "Mocap House");
            for (var i = 0; i < 22; i++)
            {
                backend.Library.AddMotionAsset($"salsa-{i}", $"Salsa step {i:00}", "org-1", "Standard", 10 + i,
                    new DateTime(2024, 1, 1).AddDays(i), new[] { i % 2 == 0 ? "Dance" : "Party" });
            }
            backend.Library.AddMotionAsset("jump-1", "Jump", "org-1", "Free", 0, new DateTime(2024, 3, 1), new[] { "Sports" });
            await backend.SignIn();
            return backend;
        }

        // B6: a word lists the matching assets page by page and the pagination text follows, as the results panel wires them.
        [Fact]
        public async Task SearchingAWordPagesThroughTheMatchingAssets()
        {
            using var backend = await StartWithCatalogue();
            var search = new MotionLibrarySearchController(StudioRuntimeUnity.motionLibraryManager, LibraryType.MotionLibrary);
            var paginationObject = UnityHost.NewInactive("Pagination");
            var pagination = paginationObject.AddComponent<PaginationController>();
            paginationObject.SetActive(true);
            search.onSearchResultsUpdated += (_, args) => pagination.UpdatePaginationState(args.paginationState, args.resultsCount);
            var pageMoves = new List<Task>();
            pagination.onPageMoveRequest += (_, delta) => pageMoves.Add(search.MovePage(delta));

            await search.SearchForText("salsa");
            Assert.Equal("Showing results 1-20 of 22", pagination.PaginationText);
            Assert.All(search.searchResults, asset => Assert.StartsWith("Salsa", asset.name));
            Assert.True(pagination.HasNextPage);
            Assert.False(pagination.HasPreviousPage);

            pagination.GoToNextPage();
            await Task.WhenAll(pageMoves);
            Assert.Equal("Showing results 21-22 of 22", pagination.PaginationText);
            Assert.Equal(2, search.searchResults.Count);
            Assert.False(pagination.HasNextPage);
            Assert.True(pagination.HasPreviousPage);

            UnityEngine.Object.DestroyImmediate(paginationObject);
        }

        [Fact]
        public async Task AFacetNarrowsTheSearchFromTheFirstPageAndClearingItRestoresAll()
        {
            using var backend = await StartWithCatalogue();
            var search = new MotionLibrarySearchController(StudioRuntimeUnity.motionLibraryManager, LibraryType.MotionLibrary);
            var activeFilters = new List<Dictionary<string, List<string>>>();
            search.onFiltersUpdated += (_, args) => activeFilters.Add(args.filters);
            await search.SearchForText("salsa");
            await search.MovePage(1);

            search.UpdateFilterFacetParameter(StudioRuntimeUnity.motionLibraryManager.GetSearchParameter("categories", "Dance"), true);
            await search.RepeatSearchWithFilters();

            Assert.True(search.AnyFiltersSelected());
            Assert.Equal(11, search.GetCurrentSearchResultsCount());
            Assert.All(search.searchResults, asset => Assert.Contains("Dance", asset.molibAssetMetaData.categories));
            Assert.Equal(new[] { "Dance" }, activeFilters.Last()["categories"]);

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
            await search.SetSortingType(LibraryResultsSorting.PriceAscending);
            Assert.Equal("Jump", search.searchResults.First().name);

            await search.MovePage(5);
            await search.MovePage(1);

            Assert.Equal(3, search.searchResults.Count);
        }
    }
}
