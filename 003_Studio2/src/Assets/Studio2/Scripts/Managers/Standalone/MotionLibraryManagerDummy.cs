/*
 * Answers IMotionLibraryManager calls from fixed local data without contacting any service. The
 * constructor builds one asset view data and stores it in a single list that both result
 * properties return, so search results and newest assets are the same list instance.
 * SearchMotionLibraryAsync logs the request, raises onSearchResultsReturned and hands back an
 * already completed task holding a freshly constructed Algolia search response. GetOrganizations
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Algolia.Search.Models.Search;
using Entities.Abstractions.Generics;
using Entities.Animation;
using EntityTypes.MotionLibrary;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Serilog;
using TeamSearch;
using TeamSearch.models;

namespace Studio2.Scripts.Managers.Standalone
{
    public class MotionLibraryManagerDummy : IMotionLibraryManager
    {
        /// <summary>
        /// Both this and motionLibraryNewestAssets return the same backing list, so an item added
        /// through one shows up through the other.
        /// </summary>
        public EventList<MotionLibraryAssetViewData> motionLibraryAssetsSearchResult => dummyAvailablePublicMotionLibraryAssets;
        public EventList<MotionLibraryAssetViewData> motionLibraryNewestAssets => dummyAvailablePublicMotionLibraryAssets;
        /// <summary>
        /// Set once in the constructor and read only by SearchMotionLibraryAsync.
        /// </summary>
        private ILogger _logger;
        
        /// <summary>
        /// The constructor puts exactly one item here; nothing else in this class adds to or
        /// removes from it.
        /// </summary>
        private EventList<MotionLibraryAssetViewData> dummyAvailablePublicMotionLibraryAssets = new EventList<MotionLibraryAssetViewData>();
        public MotionLibraryManagerDummy()
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<MotionLibraryManagerDummy>();
            // The list is filled before the event below is invoked, so any handler reading the
            // result properties would already see the item.
            dummyAvailablePublicMotionLibraryAssets.Add(CreateMotionLibraryAssetViewData());
            // Subscribers can only attach after construction returns, so at this point the
            // null-conditional finds no handlers and the call does nothing; later subscribers
            // never receive this notification.
            onMotionLibrarySearchInitialized?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Builds a new view data on each call from a hit with fixed positional values, passing
        /// null only for the banner url, subcategories and tags. The two timestamps are read from
        /// DateTime.Now at call time and converted with ToOADate to OLE Automation doubles, so
        /// items created at different moments differ only in those values.
        /// </summary>
        public MotionLibraryAssetViewData CreateMotionLibraryAssetViewData()
        {
            var randomMotionAsset = new MotionLibraryAssetHit(
                "randomId",
                "randomTitle",
                null, // no banner url
                new List<string> {"category1, category2",}, 
                null, // no subcategories
                "randomPublisher",
                "Male",
                false,
                "Free",
                0,
                0,
                60,
                null, // no tags
                0, 
                100,
                DateTime.Now.ToOADate(),
                DateTime.Now.ToOADate()
            );
            
            return new MotionLibraryAssetViewData(randomMotionAsset);
        }

        public Dictionary<string, EventList<IMotionLibrarySearchParameter>> GetSearchFacets()
        {
            throw new NotImplementedException();
        }

        public EventList<IMotionLibrarySearchParameter> GetSearchFacet(string facet)
        {
            throw new NotImplementedException();
        }

        public IMotionLibrarySearchParameter GetSearchParameter(string categoryName, string parameterName)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public bool IsSinglePublisherSearch()
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificCategoryAsync(string categoryName, LibraryType libraryType = default,
            LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A fresh empty list per call, so a caller that adds to it changes nothing seen by later
        /// callers.
        /// </summary>
        public List<RmpOrganization> GetOrganizations()
        {
            return new List<RmpOrganization>();
        }

        public Task<T> DownloadAssetAsync<T>(TeamId teamId, AssetId assetId) where T : class
        {
            throw new NotImplementedException();
        }

        public Task<CharacterClip> DownloadMotionLibraryAnimationAsync(AssetId asset_id, bool downloadPreview)
        {
            throw new NotImplementedException();
        }

        public Task<List<RmpMotionAsset>> GetMotionAssetsAsync(string[] ids)
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchMotionLibraryAsync(string query, int page = 0,
            Dictionary<string, List<string>> filters = null, LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            // Only query and page reach the log; filters, libraryType and sorting are not read
            // anywhere in this method.
            _logger.Information($"Requested Motion Library Search for \"{query}\" and page {page}");
            // No hits or paging data are set on this response, so callers receive the response
            // type's defaults rather than the list held in
            // dummyAvailablePublicMotionLibraryAssets.
            var results = new Algolia.Search.Models.Search.SearchResponse<MotionLibraryAssetHit>();

            // Raised synchronously before the task is created, so handlers run while the caller is
            // still inside this call, before it can await the result.
            onSearchResultsReturned?.Invoke(this, EventArgs.Empty);
            
            // Task.FromResult yields a task that is already complete, so awaiting it continues
            // immediately without waiting.
            return Task.FromResult(new MotionLibrarySearch.LibrarySearchResults(results));
        }

        public string GetPublisherBanner(string org_id)
        {
            throw new NotImplementedException();
        }

        public string GetPublisherLogo(string org_id)
        {
            throw new NotImplementedException();
        }

        public string GetMotionLibraryAssetAnimationPreviewUrl(AssetId asset_id)
        {
            throw new NotImplementedException();
        }

        public void ClearSearch()
        {
            throw new NotImplementedException();
        }

        public void ClearTeam()
        {
            throw new NotImplementedException();
        }

        public Task<MotionLibrarySearch.LibrarySearchResults> SearchForSpecificPublisherAsync(string publisherId, LibraryType libraryType = default,
            LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            throw new NotImplementedException();
        }

        public Task<float> GetCurrentFundsInAccountAsync()
        {
            throw new NotImplementedException();
        }

        public EventList<MotionLibraryAssetViewData> GetCartData()
        {
            throw new NotImplementedException();
        }

        public bool IsAssetInCart(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public bool IsCartEmpty()
        {
            throw new NotImplementedException();
        }

        public int GetCartItemsCount()
        {
            throw new NotImplementedException();
        }

        public Task<RmpOrder> PurchaseAssetsInCartAsync()
        {
            throw new NotImplementedException();
        }

        public Task EmptyCart()
        {
            throw new NotImplementedException();
        }

        public Task AddAssetToCartAsync(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public Task RemoveAssetFromCartAsync(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        string IMotionLibraryManager.GetOrganizationName(string organizationId)
        {
            throw new NotImplementedException();
        }

        bool IMotionLibraryManager.IsAssetPurchased(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public AssetState GetAssetState(MotionLibraryAssetViewData asset)
        {
            throw new NotImplementedException();
        }

        public Task<bool> DownloadAssetFbx(AssetId assetId, string folderPath, string assetName, Action openFolderAction)
        {
            throw new NotImplementedException();
        }
        
        public Task<byte[]> DownloadMotionLibraryAssetThumbnailAsync(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            throw new NotImplementedException();
        }

        public Task<JalvorixSession.MotionLibrarySearch.LibrarySearchResults> SearchForAllResults(LibraryType libraryType = default, LibraryResultsSorting sorting = LibraryResultsSorting.Default)
        {
            throw new NotImplementedException();
        }

        public int GetSearchResultsCount()
        {
            throw new NotImplementedException();
        }

        public bool AnyFacetFiltersSelected()
        {
            throw new NotImplementedException();
        }

        public void SetMotionLibrarySearchIndex(LibraryResultsSorting sortingType)
        {
            throw new NotImplementedException();
        }

        public bool AreAllCartItemsPurchased()
        {
            throw new NotImplementedException();
        }

        public Task InitializeAndLoad(TeamId teamId, IProgress<float> progressor)
        {
            throw new NotImplementedException();
        }

        public event EventHandler onSelectionChanged
        {
            add => throw new NotImplementedException();
            remove { }
        }

        public event EventHandler<CartUpdatedEventArgs> onCartUpdated
        {
            add => throw new NotImplementedException();
            remove { }
        }

        event EventHandler IMotionLibraryManager.onTeamLibraryDataUpdated
        {
            add => throw new NotImplementedException();
            remove { }
        }

        event EventHandler IMotionLibraryManager.onTeamBalanceTopUp
        {
            add => throw new NotImplementedException();
            remove { }
        }

        event EventHandler<List<MotionLibraryAssetViewData>> IMotionLibraryManager.onTeamPurchaseCompleted
        {
            add => throw new NotImplementedException();
            remove { }
        }

        /// <summary>
        /// Raised only by SearchMotionLibraryAsync, once per call.
        /// </summary>
        public event EventHandler onSearchResultsReturned;
        /// <summary>
        /// Raised only from the constructor; see the note there on why no handler receives it.
        /// </summary>
        public event EventHandler onMotionLibrarySearchInitialized;
    }
}
