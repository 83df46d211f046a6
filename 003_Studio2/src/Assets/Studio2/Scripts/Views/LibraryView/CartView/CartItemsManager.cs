using System;
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.LibraryView.CartView
{
    /// <summary>
    /// The cart's list: one entry per asset in the team's cart, marked when already purchased; an entry's remove
    /// button takes its asset out of the cart. The total counts only the assets still to buy.
    /// </summary>
    public class CartItemsManager : EntryGenericInstancer<CartItemEntry>
    {
        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private readonly IMotionLibraryManager _motionLibraryManager;

        public IEnumerable<MotionLibraryAssetViewData> CartItems => _motionLibraryManager.GetCartData();

        public int GetCartTotalCost()
        {
            return CartItems.Where(asset => !_motionLibraryManager.IsAssetPurchased(asset)).Sum(asset => asset.molibAssetMetaData.price_usd);
        }

        /// <summary>Shows the team's cart; the cart list is one list that follows every load, so it is bound once.</summary>
        public void UpdateCartDatasource()
        {
            if (DataSource == null)
            {
                SetDataSource(_motionLibraryManager.GetCartData());
            }
        }

        public void UpdateCartItemsAssetStates()
        {
            foreach (var entry in entries)
            {
                entry.SetIsAlreadyPurchased(_motionLibraryManager.IsAssetPurchased(entry.value));
            }
        }

        protected override void OnEntryToBeCreated(CartItemEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onEntryRequestRemove += Entry_onEntryRequestRemove;
        }

        protected override void OnEntryToBeDestroyed(CartItemEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onEntryRequestRemove -= Entry_onEntryRequestRemove;
        }

        private async void Entry_onEntryRequestRemove(object sender, MotionLibraryAssetViewData asset)
        {
            await _motionLibraryManager.RemoveAssetFromCartAsync(asset);
        }
    }
}
