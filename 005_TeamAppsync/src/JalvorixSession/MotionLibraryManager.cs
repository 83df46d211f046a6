/*
 * Keeps one team's motion-library state between the API, the search index and the panels.
 * InitializeAndLoad fills organizations, entitlements, the cart and the facets in that order and
 * then raises the library event; later calls reuse the team id and cart id it stored. Each cart
 * change goes to the API, which answers with the whole cart, and SetCart rebuilds the local list
 * from that answer while reusing view data it already holds. Ownership comes from a set of asset
 * ids that LoadEntitlements refills at load and after checkout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.Interfaces;
using EntityTypes.MotionLibrary;
using JalvorixSession.models;
using TeamSearch;
using TeamSearch.models;

namespace JalvorixSession
{
    /// <summary>
    /// The motion library of the selected team: search with facets, the team's cart, balance, purchases and the
    /// assets the team owns (its entitlements).
    /// </summary>
    public class MotionLibraryManager : IMotionLibraryManager
    {
        public event EventHandler<CartUpdatedEventArgs> onCartUpdated;
        private EventHandler _onTeamLibraryDataUpdated;
        /// <summary>
        /// Stays true after the first load finishes, for every later team too; the event's add
        /// accessor reads it.
        /// </summary>
        private bool _isTeamLibraryLoaded;

        /// <summary>
        /// Raised when the selected team's library has been loaded; a handler added after that is called on the next frame,
        /// once the scene of the panel that woke later is awake, if it is still added then.
        /// </summary>
        public event EventHandler onTeamLibraryDataUpdated
        {
            add
            {
                _onTeamLibraryDataUpdated += value;
                if (_isTeamLibraryLoaded)
                {
                    AsyncThread.RunOnMainThreadIfStillAdded(() => _onTeamLibraryDataUpdated, value, () => value(this, EventArgs.Empty));
                }
            }
            remove => _onTeamLibraryDataUpdated -= value;
        }

        /// <summary>Raised on the main thread when the selected team's balance has been topped up (the API's top-up subscription).</summary>
        public event EventHandler onTeamBalanceTopUp;
        public event EventHandler<List<MotionLibraryAssetViewData>> onTeamPurchaseCompleted;
        public event EventHandler onSearchResultsReturned;

        private readonly MotionLibraryApi _api;
        private readonly MotionLibrarySearch _search;
        private readonly EventList<MotionLibraryAssetViewData> _cartItems = new EventList<MotionLibraryAssetViewData>();
        private readonly HashSet<string> _purchasedItemIds = new HashSet<string>();
        /// <summary>
        /// Facet name to its values, rebuilt only by LoadFacets during InitializeAndLoad and not by
        /// later searches.
        /// </summary>
        private readonly Dictionary<string, EventList<IMotionLibrarySearchParameter>> _facets = new Dictionary<string, EventList<IMotionLibrarySearchParameter>>();
        private List<RmpOrganization> _organizations = new List<RmpOrganization>();
        private TeamId _teamId;
        private RmpCart _cart;

        public MotionLibraryManager(MotionLibraryApi api, MotionLibrarySearch search)
        {
            _api = api;
            _search = search;
        }

        public async Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor)
        {
            // Drops the previous team's top-up subscription before switching; on the first call
            // _teamId still holds its default value.
            _api.UnsubscribeToTeamBalanceTopUp(_teamId);
            _teamId = teamId;
            // The subscription task is not awaited, so loading goes on at once; each top-up hands
            // the raise to AsyncThread.RunOnMainThread.
            _ = _api.SubscribeToTeamBalanceTopUp(teamId, () => AsyncThread.RunOnMainThread(() => onTeamBalanceTopUp?.Invoke(this, EventArgs.Empty)));
            // Organizations have to be loaded before LoadFacets, which turns organization ids in
            // the facets into names.
            _organizations = await _api.ListOrganizations();
            progressor?.Report(0.25f);
            await LoadEntitlements();
            progressor?.Report(0.5f);
            // The right side runs only when the team has no cart yet (a null answer), so a cart is
            // created at most once here.
            SetCart(await _api.GetUserTeamCart(teamId) ?? await _api.CreateTeamCart(teamId));
            progressor?.Report(0.75f);
            // Facets come from an empty-query search of the whole motion library, so their counts
            // cover every asset in that index.
            LoadFacets((await _search.SearchAsync("", 0, null, LibraryType.MotionLibrary, LibraryResultsSorting.Default, teamId)).facets);
            progressor?.Report(1f);
            // Set before the raise so that a handler added from inside a handler of this raise
            // also gets its deferred call.
            _isTeamLibraryLoaded = true;
            _onTeamLibraryDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        public async Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0,
            Dictionary<string, List<string>> filters = null, LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            // Uses the team of the last InitializeAndLoad, which only TeamLibrary searches filter
            // by; the event carries no results, only that a search came back.
            var results = await _search.SearchAsync(query, page, filters, libraryType, sorting, _teamId);
            onSearchResultsReturned?.Invoke(this, EventArgs.Empty);
            return results;
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            return SearchMotionLibraryAsync("", 0, null, libraryType, sorting);
        }

        public Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets()
        {
            return _facets;
        }

        public IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName)
        {
            // Null when the category is unknown or none of its values has that filter name; names
            // compare by ordinal string equality.
            return _facets.TryGetValue(categoryName, out var parameters)
                ? parameters.FirstOrDefault(parameter => parameter.GetFilterParameterName() == parameterName)
                : null;
        }

        public string GetOrganizationName(string organizationId)
        {
            return _organizations.FirstOrDefault(organization => organization.id == organizationId)?.name;
        }

        public EventList<MotionLibraryAssetViewData> GetCartData() => _cartItems;

        /// <summary>
        /// Compares asset ids, so a different view-data object for the same asset still counts as
        /// in the cart.
        /// </summary>
        public bool IsAssetInCart(MotionLibraryAssetViewData asset) => _cartItems.Any(item => item.molibAssetMetaData.asset_id == asset.molibAssetMetaData.asset_id);

        public bool IsCartEmpty() => _cartItems.Count == 0;

        public int GetCartItemsCount() => _cartItems.Count;

        public async Task AddAssetToCartAsync(MotionLibraryAssetViewData asset)
        {
            if (IsAssetPurchased(asset))
            {
                throw new InvalidOperationException($"{asset.name} is already in the team library");
            }
            // Needs the cart from InitializeAndLoad. Passing the asset lets SetCart keep this view
            // data for the new line instead of building one from the API's record.
            SetCart(await _api.AddTeamCartItem(_cart.cart_id, asset.molibAssetMetaData.asset_id, _teamId), asset);
        }

        public async Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset)
        {
            SetCart(await _api.RemoveCartItem(_cart.cart_id, asset.molibAssetMetaData.asset_id));
        }

        public async Task EmptyCart()
        {
            SetCart(await _api.EmptyCart(_cart.cart_id));
        }

        public bool AreAllCartItemsPurchased() => _cartItems.All(IsAssetPurchased);

        public bool IsAssetPurchased(MotionLibraryAssetViewData asset) => _purchasedItemIds.Contains(asset.molibAssetMetaData.asset_id);

        public AssetState GetAssetState(MotionLibraryAssetViewData asset)
        {
            // Ownership wins over cart membership: an owned asset still listed in the cart reports
            // Purchased.
            if (IsAssetPurchased(asset))
            {
                return AssetState.Purchased;
            }
            return IsAssetInCart(asset) ? AssetState.InCart : AssetState.Available;
        }

        public Task<float> GetCurrentFundsInAccountAsync()
        {
            return _api.GetTeamAccountBalance(_teamId);
        }

        public async Task<RmpOrder> PurchaseAssetsInCartAsync()
        {
            var order = await _api.Checkout(_cart.cart_id, _teamId);
            // Taken before SetCart clears _cartItems: keeps the cart lines whose asset id appears
            // among the order lines, so a cart of A and B with an order line for A gives [A].
            var purchased = _cartItems.Where(item => order.item_lines.Any(line => line.id == item.molibAssetMetaData.asset_id)).ToList();
            // Reloaded before the event so handlers already see the new assets as Purchased.
            await LoadEntitlements();
            SetCart(await _api.GetUserTeamCart(_teamId) ?? await _api.CreateTeamCart(_teamId));
            onTeamPurchaseCompleted?.Invoke(this, purchased);
            return order;
        }

        private async Task LoadEntitlements()
        {
            _purchasedItemIds.Clear();
            _purchasedItemIds.UnionWith((await _api.ListTeamItemEntitlements(_teamId)).Select(entitlement => entitlement.item_id));
        }

        private void LoadFacets(Dictionary<string, Dictionary<string, long>> facets)
        {
            _facets.Clear();
            foreach (var facet in facets)
            {
                // Each facet value becomes a parameter keeping the raw value for filtering and its
                // hit count; only the organization facet takes a display name from the loaded
                // organizations, falling back to the raw id.
                _facets[facet.Key] = new EventList<IMotionLibrarySearchParameter>(facet.Value.Select(value =>
                    new MotionLibrarySearchParameter(facet.Key, value.Key,
                        facet.Key == "organization" ? GetOrganizationName(value.Key) ?? value.Key : value.Key, value.Value)));
            }
        }

        /// <summary>Takes the cart the API answered; lines keep the view data already shown for them.</summary>
        private void SetCart(RmpCart cart, MotionLibraryAssetViewData added = null)
        {
            _cart = cart;
            // Maps asset id to view data already known: current lines first, then the added asset;
            // GroupBy with First keeps the earlier one when an id appears twice.
            var known = _cartItems.Concat(added == null ? Enumerable.Empty<MotionLibraryAssetViewData>() : new[] { added })
                .GroupBy(item => item.molibAssetMetaData.asset_id)
                .ToDictionary(group => group.Key, group => group.First());
            _cartItems.Clear();
            // Rebuilt in the API's line order. With A known and B added, an answer of A and B
            // reuses both objects, an answer of only B drops A, and a line never seen before goes
            // through ToViewData.
            foreach (var line in cart.item_lines)
            {
                _cartItems.Add(known.TryGetValue(line.id, out var viewData) ? viewData : ToViewData(line));
            }
            onCartUpdated?.Invoke(this, new CartUpdatedEventArgs(_cartItems.Count));
        }

        private MotionLibraryAssetViewData ToViewData(RmpMotionAsset asset)
        {
            var price = asset.price_category?.price_usd ?? 0;
            // Wraps the cart record in a MotionLibraryAssetHit so it gets the same view data as a
            // search hit; a missing price category gives price 0, and a missing organization or
            // category gives null through ?.
            return new MotionLibraryAssetViewData(new MotionLibraryAssetHit(asset.id, asset.title, null, asset.categories, asset.sub_categories,
                asset.organization?.name, asset.actor_gender, asset.is_looping, asset.price_category?.id, price, 0, asset.fps, null,
                asset.start_frame, asset.end_frame, 0, 0));
        }
    }
}
