/*
 * Tests the face-capture add-on paywall on a free team whose backend refuses the trial. After
 * signing in, the panel is told whether the trial was used and opened from a pairing source. The
 * test starts the trial and polls until activation ends. It checks the panel's texts and that the
 * commercial manager still reports no face capture and the free plan. Last, a generic
 * export-format paywall is opened to check that it names the feature and the plan.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using GarmeDor.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio2.Tests.Paywall
{
    [Collection(TeamBackendCollection.NAME)]
    public class FaceCaptureAddonPanelTests
    {
        // B7: on the free plan the face-capture add-on panel offers the trial; the backend refuses it, the panel says so,
        // face capture stays locked and the team stays on the free plan, whose name the generic paywall gives.
        [Fact]
        public async Task OnTheFreePlanThePanelOffersTheTrialAndTheRefusedTrialLeavesFaceCaptureLocked()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            var root = UnityHost.NewInactive("FaceCaptureAddonRequiredFloatingPanel");
            var panel = root.AddComponent<FaceCaptureAddonRequiredFloatingPanel>();
            root.SetActive(true);
            var commerce = StudioRuntimeUnity.s_CommercialManager;

            // The panel's texts depend on this flag: an unused trial gives the free-trial offer
            // checked next.
            panel.FaceCaptureTrialUsed = await commerce.HasUsedTrial(TrialTypes.FaceCapture, false);
            panel.OpenFromSource("face_capture_pairing");
            Assert.True(panel.IsVisible);
            Assert.Equal("Try Face Capture for free!", panel.TitleText);
            Assert.Equal("Activate the 14-day trial", panel.SubtitleText);

            panel.StartFaceCaptureTrial();
            // Activation runs in the background, so the loop polls every 10 ms and fails the test
            // after 10 seconds instead of hanging.
            var clock = Stopwatch.StartNew();
            while (panel.ActivatingFaceCaptureTrial)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "trial activation did not end");
                Thread.Sleep(10);
            }

            Assert.False(panel.FaceCaptureActivationSucceeded);
            Assert.Equal("No trial is available for this team", panel.ActivatingFaceCaptureTrialText);
            Assert.Equal("Close", panel.ActivatedTrialButtonText);
            // The refused trial must leave the team's entitlements and plan unchanged.
            Assert.False(commerce.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture);
            Assert.Equal(RmpPlanType.free, await commerce.GetTeamStudioPlanType(StudioRuntimeUnity.selectedTeamId));

            panel.CloseFloatingPanel();
            // Closing after the refusal marks the trial as used, which switches the title to the
            // add-on-required wording.
            Assert.True(panel.FaceCaptureTrialUsed);
            Assert.Equal("Face Capture add-on required", panel.TitleText);

            // A locked feature's generic paywall names the feature and the team's plan.
            var genericObject = UnityHost.NewInactive("GenericPaywallFloatingPanel");
            var generic = genericObject.AddComponent<GenericPaywallFloatingPanel>();
            genericObject.SetActive(true);
            generic.SetPaywallTypeAndOpen(GenericPaywallTypes.EXPORT_FILE_FORMATS, "export_panel");
            Assert.Equal("You don't have access to additional export file formats", generic.TitleText);
            Assert.Equal("Additional export file formats are not available on the Free plan.", generic.DescriptionText);
            // The generic paywall's object is destroyed immediately before the test returns.
            UnityEngine.Object.DestroyImmediate(genericObject);
        }
    }
}
