using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Tests.Devices;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    [Collection(TeamBackendCollection.NAME)]
    public class ActorFiltersTests
    {
        [Fact]
        public async Task F3_ElevationTrackingOnTheFreePlanOpensTheSmartsuitPro2Paywall()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn(); // the free plan
            await SimulatedDesk.StartDeviceServicesOnFreePorts();
            StudioRuntimeUnity.LoadPlayerPrefs();
            var tracking = new StudioMixPanelTrackingManagerDummy();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, tracking);
            DependencySolver.Register(StudioInjectionKey.IInputPairingManager, new InputPairingManager(tracking, StudioRuntimeUnity.s_CommercialManager));
            StudioRuntimeUnity.StartSceneServices();
            var visualizerObject = new GameObject("Entities3DView");
            visualizerObject.AddComponent<EntityVisualizer>();
            var shortcutsObject = new GameObject("Shortcuts");
            shortcutsObject.AddComponent<ShortcutsManager>();
            var presenterObject = UnityHost.NewInactive("ScenePresenter");
            presenterObject.AddComponent<ScenePresenter>();
            presenterObject.SetActive(true);
            var scene = StudioRuntimeUnity.sceneManager.OpenScene(new SceneId("f3-" + Guid.NewGuid()), new ProjectId("p"), "F3");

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
            Object.DestroyImmediate(presenterObject);
            Object.DestroyImmediate(shortcutsObject);
            Object.DestroyImmediate(visualizerObject);
            StudioRuntimeUnity.CloseScene(scene.sceneId);
            await StudioRuntimeUnity.StopDeviceServices();
        }
    }
}
