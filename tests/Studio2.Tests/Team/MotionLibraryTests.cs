/*
 * Tests searching and buying in the motion library against a catalogue seeded on the test backend.
 * StartWithCatalogue adds the assets before signing in and hands the fixture to the caller, which
 * disposes it. The first test checks paging, category filters, price sorting and facet lookups.
 * The second fills a cart and shows the purchase fails on too small a balance and succeeds on a
 * big enough one. It also checks that bought assets join the team library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeDor;
using JalvorixSession.models;
using TeamSearch;
using Xunit;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class MotionLibraryTests
    {
        private static async Task<TeamBackendFixture> StartWithCatalogue(int assets)
        {
            var backend = new TeamBackendFixture();
            backend.Library.AddOrganization("org-1", "Mocap House");
            for (var i = 0; i < assets; i++)
            {
                // Every fifth asset (i = 0, 5, 10, …) is free at price 0, and the rest cost 10 +
                // i. Even indices are in Dance and odd ones in Sports. Each asset is dated one day
                // after the one before.
                backend.Library.AddMotionAsset($"asset-{i}", $"Motion {i:00}", "org-1", i % 5 == 0 ? "Free" : "Standard", i % 5 == 0 ? 0 : 10 + i,
                    new DateTime(2024, 1, 1).AddDays(i), new[] { i % 2 == 0 ? "Dance" : "Sports" });
            }
            await backend.SignIn();
            return backend;
        }

        [Fact]
        public async Task SearchReturnsPagesOfResultsAndFacetsFilterAndCountThem()
        {
            using var backend = await StartWithCatalogue(25);
            var library = StudioRuntimeUnity.motionLibraryManager;

            // An empty query matches all 25 assets, served 20 per page. Page 0 holds 20, and page
            // 1 holds the other 5 with no name in common.
            var firstPage = await library.SearchMotionLibraryAsync("");
            var secondPage = await library.SearchMotionLibraryAsync("", 1);
            // Dance holds the even indices 0 to 24, which is 13 assets.
            var dance = await library.SearchMotionLibraryAsync("motion", 0,
                new Dictionary<string, List<string>> { ["categories"] = new List<string> { "Dance" } });
            // Sorted by ascending price, the first result is one of the free assets at price 0.
            var cheapestFirst = await library.SearchMotionLibraryAsync("", 0, null, LibraryType.MotionLibrary, LibraryResultsSorting.PriceAscending);

            Assert.Equal(25, firstPage.totalResults);
            Assert.Equal(2, firstPage.pagesCount);
            Assert.Equal(20, firstPage.assets.Count);
            Assert.Equal(5, secondPage.assets.Count);
            Assert.Empty(firstPage.assets.Select(a => a.name).Intersect(secondPage.assets.Select(a => a.name)));
            Assert.Equal(13, dance.totalResults);
            Assert.All(dance.assets, asset => Assert.Contains("Dance", asset.molibAssetMetaData.categories));
            Assert.Equal(MotionLibraryAssetViewData.MoLibAssetPriceCategories.Free, cheapestFirst.assets.First().molibAssetMetaData.price_tier);

            var categories = library.GetSearchFacets()["categories"];
            Assert.Equal(new[] { "Dance", "Sports" }, categories.Select(c => c.GetFilterParameterName()).OrderBy(n => n));
            Assert.Equal("Mocap House", library.GetSearchParameter("organization", "org-1").GetFilterParameterDisplayName());
            // An unknown category value yields null, not an error.
            Assert.Null(library.GetSearchParameter("categories", "Cooking"));
        }

        [Fact]
        public async Task TheCartIsBoughtOnlyWithEnoughBalanceAndBoughtAssetsJoinTheTeamLibrary()
        {
            using var backend = await StartWithCatalogue(3);
            var library = StudioRuntimeUnity.motionLibraryManager;
            // Of the three assets, index 0 is free while indices 1 and 2 cost 11 and 12. The cart
            // therefore holds two items totalling 23.
            var assets = (await library.SearchMotionLibraryAsync("")).assets.Where(a => a.molibAssetMetaData.price_usd > 0).ToList();
            List<MotionLibraryAssetViewData> purchased = null;
            library.onTeamPurchaseCompleted += (_, items) => purchased = items;

            foreach (var asset in assets)
            {
                await library.AddAssetToCartAsync(asset);
            }
            Assert.Equal(2, library.GetCartItemsCount());

            backend.Library.SetTeamBalance(StudioRuntimeUnity.selectedTeamId.Value, 20);
            // A balance of 20 is below the total of 23, so the purchase is expected to fail with
            // ApiException and leave the cart unpurchased.
            await Assert.ThrowsAsync<ApiException>(() => library.PurchaseAssetsInCartAsync());
            Assert.False(library.AreAllCartItemsPurchased());

            backend.Library.SetTeamBalance(StudioRuntimeUnity.selectedTeamId.Value, 30);
            // With a balance of 30 the purchase goes through and 30 − 23 = 7 remains.
            var order = await library.PurchaseAssetsInCartAsync();

            Assert.Equal(2, order.item_lines.Count);
            Assert.Equal(7f, await library.GetCurrentFundsInAccountAsync());
            Assert.Equal(2, purchased.Count);
            Assert.True(library.IsCartEmpty());
            Assert.All(assets, asset => Assert.Equal(EntityTypes.MotionLibrary.AssetState.Purchased, library.GetAssetState(asset)));
            var teamLibrary = await library.SearchForAllResults(LibraryType.TeamLibrary);
            Assert.Equal(assets.Select(a => a.name).OrderBy(n => n), teamLibrary.assets.Select(a => a.name).OrderBy(n => n));
            // A purchased asset can no longer be added to the cart.
            await Assert.ThrowsAsync<InvalidOperationException>(() => library.AddAssetToCartAsync(assets[0]));
        }
    }
}
