/*
 * Drives the motion library cart popup. It shows the cart total against the team balance, enforces
 * the role permissions passed in through SetUserRoleData and runs a two-step purchase. The motion
 * library manager's events feed it. Cart changes only refresh the bindings. Team data updates and
 * completed purchases reload the cart data source and fetch the balance again, while top-ups only
 * refetch the balance. Prices come live from the cart items manager, and the balance is cached in
 * teamBalance and updated asynchronously.
 */
using System;
using System.Collections.Generic;
using Entities.Helper;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary
{
    public class CartViewFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private CartItemsManager cartItemsManager;


        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private IMotionLibraryManager motionLibraryManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager mixPanelTrackingManager;

        #region Private variables

        private Serilog.ILogger _logger;

        /// <summary>
        /// Last fetched balance. It starts at 0, so until the first fetch completes any cart with a
        /// positive total reads as over budget.
        /// </summary>
        private float teamBalance;
        /// <summary>
        /// Set by the first press of the purchase button and reset only when the panel opens; it
        /// switches the button label to the confirm text.
        /// </summary>
        private bool purchasedClickedOnce;
        private string userRole;
        #endregion

        #region Public variables

        public bool CanAddToTeamBalance { get; private set; }
        public bool CanUseTeamBalance { get; private set; }
        public bool IsPurchaseInProgress { get; private set; }
        public bool PurchaseCompleted { get; private set; }

        #endregion

        #region Properties

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.LIBRARIES_MOTION_LIBRARY_CART_PANEL;

        private int totalPrice => cartItemsManager.GetCartTotalCost();
        #endregion

        #region Public properties

        /// <summary>
        /// Example: a balance of 120 and a total of 150 gives false and shows the balance in the
        /// error colour, while a balance of 150 and a total of 150 gives true.
        /// </summary>
        public bool HasSufficientBalance => teamBalance >= totalPrice;
        public bool IsPurchaseButtonEnabled => HasSufficientBalance && !IsCartEmpty;
        /// <summary>
        /// Stricter than IsPurchaseButtonEnabled: the user's role must allow purchasing, and at
        /// least one cart item must still be unpurchased.
        /// </summary>
        public bool IsPurchaseButtonInteractable => !IsCartEmpty && HasSufficientBalance && CanUseTeamBalance && !motionLibraryManager.AreAllCartItemsPurchased();
        public bool IsCartEmpty => motionLibraryManager.IsCartEmpty();
        public int ItemsPurchasedCount { get; private set; }

        public string CartButtonText => purchasedClickedOnce ? "Confirm purchase" : "Purchase";

        /// <summary>
        /// Whole-dollar text, so a balance of 120.4 shows as "$120".
        /// </summary>
        public string TeamBalanceString => $"${teamBalance:F0}";

        public string TotalPriceString => $"${totalPrice:F0}";

        public string ItemsPurchasedText => UiUtilities.SingularPluralCountText(ItemsPurchasedCount, "asset") + " successfully purchased";

        /// <summary>
        /// Null means no tooltip; otherwise the text names the user's role as set by
        /// SetUserRoleData.
        /// </summary>
        public string AddToTeamBalanceTooltipText => CanAddToTeamBalance ? null : "Your team role '<b>" + userRole + "</b>' is not allowed to top-up your team balance";
        public string UseTeamBalanceTooltipText => CanUseTeamBalance ? null : "Your team role '<b>" + userRole + "</b>' is not allowed to purchase";
        public Color TeamBalanceColor => HasSufficientBalance ?
            StudioColorManager.GetColor(UIColorTags.SignalSuccessPrimary) : StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);

        #endregion

        #region Unity methods

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<CartViewFloatingPanel>().WithUnityContext(this);

            motionLibraryManager.onCartUpdated += MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated += MotionLibraryManager_onTeamLibraryDataUpdated;
            motionLibraryManager.onTeamPurchaseCompleted += MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onTeamBalanceTopUp += MotionLibraryManager_onTeamBalanceTopUp;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            motionLibraryManager.onCartUpdated -= MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated -= MotionLibraryManager_onTeamLibraryDataUpdated;
            motionLibraryManager.onTeamPurchaseCompleted -= MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onTeamBalanceTopUp -= MotionLibraryManager_onTeamBalanceTopUp;
        }

        private void MotionLibraryManager_onTeamLibraryDataUpdated(object sender, EventArgs e)
        {
            UpdateCartData();
        }

        private void MotionLibraryManager_onCartUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Purchased items change state, so the cart rows are refreshed after the data reload.
        /// </summary>
        private void MotionLibraryManager_onTeamPurchaseCompleted(object sender, List<MotionLibraryAssetViewData> e)
        {
            UpdateCartData();
            cartItemsManager.UpdateCartItemsAssetStates();
        }

        //Top up team balance

        private void MotionLibraryManager_onTeamBalanceTopUp(object sender, EventArgs e)
        {
            UpdateBalance();
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // Each opening restarts the two-step confirmation and hides the previous purchase
            // result.
            purchasedClickedOnce = false;
            PurchaseCompleted = false;
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CART_OPENED);
            RaiseOnValueChanged();
        }
        #endregion
        /// <summary>
        /// Role data comes from outside; until this is called, both permissions are false and the
        /// role text is null.
        /// </summary>
        public void SetUserRoleData(string userRole, bool canAddToTeamBalance, bool canUseTeamBalance)
        {
            this.userRole = userRole;

            CanAddToTeamBalance = canAddToTeamBalance;
            CanUseTeamBalance = canUseTeamBalance;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only ArgumentException is caught and logged, and in that case teamBalance keeps its
        /// previous value.
        /// </summary>
        private async void UpdateBalance()
        {
            try
            {
                teamBalance = await motionLibraryManager.GetCurrentFundsInAccountAsync();
                RaiseOnValueChanged();
            }
            catch (ArgumentException argumentException)
            {
                _logger.Error(argumentException, "Could not read team balance");
            }
        }

        /// <summary>
        /// Reloads the cart items first, then starts the balance fetch without waiting for it.
        /// </summary>
        private void UpdateCartData()
        {
            cartItemsManager.UpdateCartDatasource();
            UpdateBalance();
        }

        #region Button Methods
        #region General methods

        public void TopUpBalance()
        {
            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.TOP_UP_BALANCE_CLICKED);
        }

        #region Purchase

        private void SetPurchaseClickedOnce()
        {
            purchasedClickedOnce = true;
            RaiseOnValueChanged();
        }

        private void SetPurchaseInProgress(bool purchaseInProgress)
        {
            IsPurchaseInProgress = purchaseInProgress;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The first call only arms the confirmation; a second call starts the checkout.
        /// </summary>
        public async void PurchaseItems()
        {
            if (!purchasedClickedOnce)
            {
                SetPurchaseClickedOnce();
                return; //The button should be pressed twice in order to make the purchase.
            }

            try
            {
                SetPurchaseInProgress(true);
                // The total and the items are captured before the purchase call, so the tracked
                // event describes the cart as it was when bought.
                int totalCost = totalPrice;

                List<MotionLibraryAssetViewData> cartItems = new List<MotionLibraryAssetViewData>(cartItemsManager.CartItems);

                // The count shown in ItemsPurchasedText is the number of item lines in the
                // purchase result.
                ItemsPurchasedCount = (await motionLibraryManager.PurchaseAssetsInCartAsync()).item_lines.Count;
                mixPanelTrackingManager.TrackCartItemsPurchased(cartItems, totalCost);
                PurchaseCompleted = true;
            }
            catch (Exception exception)
            {
                // Any failure shows the checkout error popup and is logged, and PurchaseCompleted
                // stays false.
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_CHECKOUT_CART_FAILED, exception, transform);
                _logger.Error(exception, "Motion Library checkout failed");
            }
            finally
            {
                // The in-progress flag clears whether the purchase succeeded or failed.
                SetPurchaseInProgress(false);
            }
        }

        /// <summary>
        /// Switches the dashboard to the team library and closes the cart.
        /// </summary>
        public void ViewTeamLibrary()
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.TeamLibrary);
            CloseFloatingPanel();
        }
        #endregion

        #endregion
        #endregion
    }
}
