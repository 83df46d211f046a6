/*
 * Shared base for the paywall modals. Each subclass supplies its modal type and learn-more link in
 * Awake, and the base reports modal openings and button clicks to the tracking manager and opens
 * the matching web pages. OpenFromSource records where the modal was triggered from before opening
 * it, and OnPanelOpen sends that source with the shown event.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public abstract class PaywallModalBase : PopupFloatingPanelSerializedProperty
    {
        protected const string DEFAULT_LEARN_MORE_LINK = "https://go.vendor.example/learn-more";

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected IStudioMixPanelTrackingManager mixPanelTrackingManager;
        protected string learnMoreLink;
        protected PaywallModalType paywallModalType;
        /// <summary>
        /// Kept from the last OpenFromSource call; opening the panel by any other route reports
        /// that earlier value, or null if there was none.
        /// </summary>
        private string source;

        protected abstract void SetPaywallModalType();
        protected abstract void SetLearnMoreLink();

        protected override void Awake()
        {
            base.Awake();
            
            // Running these in Awake sets the type and link before any open or click can be
            // tracked.
            SetPaywallModalType();
            SetLearnMoreLink();
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            mixPanelTrackingManager.TrackPaywallModalShown(paywallModalType, source);
            RaiseOnValueChanged();
        }

        public void OpenFromSource(string source)
        {
            this.source = source;
            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        #region External urls

        public void OpenLearnMore()
        {
            mixPanelTrackingManager.TrackPaywallModalUserAction("learn_more", paywallModalType);
            // Subclasses that leave the link null, empty or whitespace fall back to the shared
            // default.
            Application.OpenURL(string.IsNullOrWhiteSpace(learnMoreLink) ? DEFAULT_LEARN_MORE_LINK : learnMoreLink);
        }

        public void OpenExploreBundles()
        {
            mixPanelTrackingManager.TrackPaywallModalUserAction("explore_bundles", paywallModalType);
            Application.OpenURL("https://www.vendor.example/products/bundles");
        }

        public void OpenComparePlans()
        {
            mixPanelTrackingManager.TrackPaywallModalUserAction("compare_plans", paywallModalType);
            Application.OpenURL("https://www.vendor.example/products/studio#Pricing-table");
        }

        public void OpenUpgradePlan()
        {
            mixPanelTrackingManager.TrackPaywallModalUserAction("upgrade_plan", paywallModalType);
            UrlHyperlink.OpenSelectedTeamSettings();
        }

        #endregion
    }
}
