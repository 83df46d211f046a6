/*
 * Declares what the panels need from one team's motion library: events for cart, library, balance,
 * purchase and search changes, a load step for a team, faceted search, a cart keyed by asset id,
 * ownership state and checkout. MotionLibraryManager implements it over MotionLibraryApi and
 * MotionLibrarySearch. InitializeAndLoad has to finish before the cart methods can reach a cart,
 * because it is what fetches or creates one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using EntityTypes.MotionLibrary;
using JalvorixSession.models;
using TeamSearch;

namespace JalvorixSession.Interfaces
{
    public interface IMotionLibraryManager
    {
        event EventHandler<CartUpdatedEventArgs> onCartUpdated;
        event EventHandler onTeamLibraryDataUpdated;
        event EventHandler onTeamBalanceTopUp;
        event EventHandler<List<MotionLibraryAssetViewData>> onTeamPurchaseCompleted;
        event EventHandler onSearchResultsReturned;

        /// <summary>
        /// Binds the manager to one team; searches, cart calls, balance and checkout after it all
        /// use that team, and the progress reports climb to 1 once loading ends.
        /// </summary>
        Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor);

        Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0,
            Dictionary<string, List<string>> filters = null, LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default);
        Task<MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default);
        Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets();
        IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName);
        string GetOrganizationName(string organizationId);

        EventList<MotionLibraryAssetViewData> GetCartData();
        bool IsAssetInCart(MotionLibraryAssetViewData asset);
        bool IsCartEmpty();
        int GetCartItemsCount();
        Task AddAssetToCartAsync(MotionLibraryAssetViewData asset);
        Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset);
        Task EmptyCart();
        bool AreAllCartItemsPurchased();

        bool IsAssetPurchased(MotionLibraryAssetViewData asset);
        AssetState GetAssetState(MotionLibraryAssetViewData asset);
        Task<float> GetCurrentFundsInAccountAsync();
        /// <summary>
        /// Checks out the whole cart, then reloads what the team owns and the cart before raising
        /// onTeamPurchaseCompleted.
        /// </summary>
        Task<RmpOrder> PurchaseAssetsInCartAsync();
    }
}
