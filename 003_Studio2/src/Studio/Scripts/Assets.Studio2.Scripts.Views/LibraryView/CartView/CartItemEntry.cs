/*
 * Wraps one library asset as a cart row. It exposes the asset's name, a price label, a thumbnail
 * and a purchased flag for the bound UI. The row's remove and view actions become events that
 * carry the asset to whoever subscribed.
 */
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.LibraryView.CartView
{
    public class CartItemEntry : DataViewEntryWithProperty<JalvorixSession.models.MotionLibraryAssetViewData>
    {
        public event EventHandler<JalvorixSession.models.MotionLibraryAssetViewData> onEntryRequestRemove;
        public event EventHandler<JalvorixSession.models.MotionLibraryAssetViewData> openAssetView;
        protected override string ViewName => value.name;

        private Texture2D thumbnail;

        public void SetThumbnail(Texture2D thumbnail)
        {
            this.thumbnail = thumbnail;
        }
        /// <summary>
        /// Unlike SetThumbnail, this raises a change notification, so bound views redraw with the
        /// new purchased state.
        /// </summary>
        public void SetIsAlreadyPurchased(bool isPurchased)
        {
            IsAlreadyPurchased = isPurchased;
            RaiseOnValueChanged();
        }
        public bool IsAlreadyPurchased { get; private set; }

        public string Title => value.name;
        public string Price
        {
            get
            {
                // Every tier other than Free is shown as a dollar sign followed by the asset's own
                // price string; the Free tier shows the literal word.
                if (value.molibAssetMetaData.price_tier != JalvorixSession.models.MotionLibraryAssetViewData.MoLibAssetPriceCategories.Free)
                {
                    return "$" + value.GetPriceString();
                }
                else
                {
                    return "Free";
                }
            }
        }
        public Texture2D AssetThumbnail => thumbnail;

        public void RemoveItemFromCart()
        {
            onEntryRequestRemove?.Invoke(this, value);
        }
        
        public void ViewAsset()
        {
            openAssetView?.Invoke(this, value);
        }
    }
}
