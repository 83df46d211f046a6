/*
 * Checks that the first-time-connected onboarding panel is hidden once its object is active, opens
 * when FloatingPanel.Open is called with its identity, and hides again on close.
 */
using Assets.Studio2.Scripts.Views.OnboardingViews;
using Jalvorix.Smartsuit.Studio;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("UnityPlayerLoop")]
    public class OnboardingTests
    {
        [Fact]
        public void GolemFirstTimeConnectedPanelHiddenAtStartOpensByItsIdentityAndCloses()
        {
            GameObject root = UnityHost.NewInactive("GolemFirstTimeConnected");
            var panel = root.AddComponent<GolemFirstTimeConnectedFloatingPanel>();
            // The component is added before activation, and one frame runs so its start-up has
            // happened before the first visibility check.
            root.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.False(panel.IsVisible);

            FloatingPanel.Open(FloatingPanelIdentity.ONBOARDING_GOLEM_FIRST_TIME_CONNECTED);

            Assert.True(panel.IsVisible);
            panel.CloseFloatingPanel();
            Assert.False(panel.IsVisible);
            Object.DestroyImmediate(root);
        }
    }
}
