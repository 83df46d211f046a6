/*
 * Paywall modal for the SMARTSUIT_PRO_II_NEEDED case; it only fixes the panel identity, the
 * tracked modal type and its learn-more link, and leaves opening, tracking and links to
 * PaywallModalBase.
 */
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public class SmartsuitPro2RequiredFloatingPanel : PaywallModalBase
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.COMMERCIAL_FLOWS_SMARTSUIT_PRO_2_ADDON_MODAL;

        protected override void SetPaywallModalType()
        {
            paywallModalType = PaywallModalType.SMARTSUIT_PRO_II_NEEDED;
        }

        protected override void SetLearnMoreLink()
        {
            learnMoreLink = "https://www.vendor.example/products/smartsuit-pro";
        }
    }
}
