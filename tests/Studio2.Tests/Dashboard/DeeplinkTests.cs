using System;
using Assets.Studio2.Scripts.Managers.Dummy;
using GarmeDor.models;
using Studio2.Scripts.Utilities;
using Studio2.Tests.UI;
using Xunit;

namespace Studio2.Tests.Dashboard
{
    [Collection("UI")]
    public class DeeplinkTests
    {
        // B5: a promo tile's app link opens the dashboard panel or the help article it names (words joined by dashes);
        // a path the app does not know is refused.
        [Fact]
        public void AnAppLinkOpensItsDashboardPanelOrHelpArticle()
        {
            // Sets the static tracker to the dummy through reflection, so opening a link runs
            // against it.
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.mixPanelTrackingManager)).SetValue(null, new StudioMixPanelTrackingManagerDummy());

            Assert.Equal("Motion Library", new RmpPromoTile { Link = "jalvorix://dashboard/motion-library" }.OpenDeeplink());
            Assert.Equal(DashboardPanelsEnum.MotionLibrary, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
            // The link's dashed words name the help article, and the call answers the article's
            // URL.
            Assert.Equal(HelpLink.GetUrl(Assets.Studio2.Scripts.UI.HelpArticles.WIFI_ERROR_CODES),
                new RmpPromoTile { Link = "jalvorix://helparticles/wifi-error-codes" }.OpenDeeplink());
            // A path the app does not know throws instead of opening anything.
            Assert.Throws<NotImplementedException>(() => new RmpPromoTile { Link = "jalvorix://settings/audio" }.OpenDeeplink());
        }
    }
}
