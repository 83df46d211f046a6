using System.Threading.Tasks;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ActorFiltersTests
    {
        [Fact]
        public async Task F3_ElevationTrackingOnTheFreePlanOpensTheSmartsuitPro2Paywall()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            host.OpenScene("F3");

            var paywallObject = UnityHost.NewInactive("SmartsuitPro2RequiredFloatingPanel");
            var paywall = paywallObject.AddComponent<SmartsuitPro2RequiredFloatingPanel>();
            paywallObject.SetActive(true);

            var viewObject = UnityHost.NewInactive("ActorFilters");
            var stepHeight = viewObject.AddComponent<MeasurementInputField>();
            UnityHost.SetField(stepHeight, "_inputField", viewObject.AddComponent<TMP_InputField>());
            var view = viewObject.AddComponent<ActorFiltersSettingsView>();
            UnityHost.SetField(view, "_faceCaptureEntry", viewObject.AddComponent<FaceCaptureEntry>());
            UnityHost.SetField(view, "_elevationTrackingStepHeightInputField", stepHeight);
            viewObject.SetActive(true);
            view.UpdateContent();

            Assert.False(paywall.IsVisible);
            view.ToggleLocomotionElevationTracking();
            Assert.True(paywall.IsVisible);
            Assert.False(view.IsElevationTrackingEnabled);

            paywall.CloseFloatingPanel();
            Object.DestroyImmediate(viewObject);
            Object.DestroyImmediate(paywallObject);
        }
    }
}
