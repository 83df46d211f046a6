/*
 * Builds the studio's recording UI around a real scene and runs two takes from the recording
 * panel. In the first take, the calibration recommendation appears first. A one-second countdown
 * follows, then recording captures eleven frames from the paired suit while a second, unpaired
 * suit also streams. Stopping produces a new one-second actor clip bound to the actor. The second
 * take is stopped before any frame arrives: no clip is added, an error popup appears and the
 * record button returns.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.RecordedClipRatingPanel;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary;
using Entities;
using Jalvorix.Smartsuit.Studio;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Pipeline;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using EntityTypes.Enums;
using GarmeDor.models.ValueObjects;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.RecordingPanelView;
using Studio2.Tests.Devices;
using Studio2.Tests.Entities;
using Studio2.Tests.Telemetry;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Capture
{
    [Collection(TelemetryCollection.NAME)]
    public class RecordingPanelTests
    {
        /// <summary>The recording panel as its scene holds it: with its countdown text, its timer and the calibration recommendation's hook.</summary>
        internal static RecordingPanel AddRecordingPanel(GameObject inactive)
        {
            // Expects an inactive object, which the caller activates only after these private
            // fields are set.
            var panel = inactive.AddComponent<RecordingPanel>();
            var timer = inactive.AddComponent<LocalTimer>();
            timer.currentTimeText = inactive.AddComponent<TextMeshProUGUI>();
            UnityHost.SetField(panel, "countdownText", inactive.AddComponent<TextMeshProUGUI>());
            UnityHost.SetField(panel, "recordingTimer", timer);
            var calibrationHook = inactive.AddComponent<FloatingPanelHookOnRequest>();
            UnityHost.SetField(calibrationHook, "panelIdentity", FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
            UnityHost.SetField(panel, "calibrationPanelHook", calibrationHook);
            return panel;
        }

        [Fact]
        public async Task E2_toggle_record_counts_down_records_the_streamed_frames_and_stops_into_a_new_clip_and_an_empty_take_is_refused()
        {
            // The telemetry backend, sign-in, device services and scene services are all started
            // before any UI is built; the backend is disposed at the end of the test through
            // using.
            using var backend = new TelemetryBackend();
            await StudioRuntimeUnity.SignInAndLoadTeamData();
            await SimulatedDesk.StartDeviceServicesOnFreePorts();
            StudioRuntimeUnity.StartSceneServices();
            var tracking = new StudioMixPanelTrackingManagerDummy();
            // The same dummy tracking manager is registered and also passed to the pairing
            // manager, so both use one instance.
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, tracking);
            DependencySolver.Register(StudioInjectionKey.IInputPairingManager, new InputPairingManager(tracking, StudioRuntimeUnity.s_CommercialManager));
            StudioRuntimeUnity.LoadPlayerPrefs();
            // A one-second countdown keeps the test short, and CountdownText reads "1" right after
            // the take is requested.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value = 1;
            var root = UnityHost.NewInactive("Studio");
            var colours = root.AddComponent<StudioColorManager>();
            UnityHost.SetField(colours, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = new ColorTheme() });
            var icons = new StudioIconManagerConfig();
            // Every scene element type and input device gets a null icon entry, so an icon lookup
            // finds a key for every enum value.
            foreach (SceneElementType type in Enum.GetValues(typeof(SceneElementType)))
                icons.SceneEntryTypes[type] = null;
            foreach (InputDevices device in Enum.GetValues(typeof(InputDevices)))
            {
                icons.deviceIcons.inputDeviceIconsExtraSmall[device] = null;
                icons.deviceIcons.inputDeviceIconsSmall[device] = null;
                icons.deviceIcons.inputDeviceIconsLarge[device] = null;
            }
            UnityHost.SetField(root.AddComponent<StudioIconManager>(), "config", icons);
            // The root is activated after the colour and icon managers have their configs; the
            // components added after this line start on an already active object.
            root.SetActive(true);
            root.AddComponent<ShortcutsManager>();
            root.AddComponent<EntityVisualizer>();
            root.AddComponent<ScenePresenter>();
            // The outliner presenter is built over OutlinerList, so outliner items are only kept
            // in a list.
            new SceneOutlinerPresenter(new OutlinerList());
            root.AddComponent<CalibrationRecommendationPanel>();
            root.AddComponent<RecordedClipRatingPanel>();
            root.AddComponent<UserRatingPanel>();
            var errors = root.AddComponent<ErrorPopupPanel>();
            var panelObject = UnityHost.NewInactive("RecordingPanel");
            var panel = AddRecordingPanel(panelObject);
            panelObject.SetActive(true);

            var scene = StudioRuntimeUnity.sceneManager.OpenScene(new SceneId("e2-" + Guid.NewGuid()), new ProjectId("p"), "E2");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            var suitComponent = suitEntity.AddComponent(new SmartsuitProComponent("SP-1"));
            scene.world.AddEntity(suitEntity);
            // Only this suit's live action is paired with the actor below, so its frames are the
            // ones expected in the clip.
            var suit = new BodyCaptureLiveAction("Suit", "SP-1", suitEntity);
            scene.world.animation.sceneLiveActions.Add(suit);
            var otherEntity = new Entity("Suit 2");     // a second suit connected, not paired: not recorded
            otherEntity.AddComponent(new SmartsuitProComponent("SP-2"));
            scene.world.AddEntity(otherEntity);
            var other = new BodyCaptureLiveAction("Suit 2", "SP-2", otherEntity);
            scene.world.animation.sceneLiveActions.Add(other);
            UnityPlayerLoop.RunFrame(0.02f);   // the scene view mirrors new entities on the main thread
            var newton = actor.GetComponent<NewtonComponent>();
            // Pairs the actor's Newton component with the first suit through the scene's
            // bundled-command path.
            scene.NewtonPairingBundledCommands(new List<ICommand> { new PairNewtonWithBodyCaptureCommand(scene.world, newton, suitComponent) }, newton);
            // A first frame at time 1.0 is pushed before checking that recording is allowed.
            suit.PushFrame(EntityTestWorlds.Frame(1.0, 1f));
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal("Recording allowed", ScenePresenter.instance.GetRecordingAllowedStateDescription());
            Assert.True(panel.CanStartRecording);

            var recommendation = FloatingPanel.Get<CalibrationRecommendationPanel>(FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
            panel.ToggleRecord();                      // the actor is not calibrated: the recommendation comes first
            Assert.True(recommendation.IsVisible);
            Assert.False(panel.IsCountdownActive);
            panel.ToggleRecord();                      // record anyway
            Assert.False(recommendation.IsVisible);
            Assert.Equal("1", panel.CountdownText);
            await SimulatedDesk.WaitUntil(() => ScenePresenter.instance.IsRecording);
            Assert.Null(panel.CountdownText);
            // Eleven frames from 2.0 to 3.0 s in 0.1 s steps (i = 0 to 10) span exactly one
            // second, which is the duration asserted for the clip; the unpaired suit's frames must
            // not add to it.
            for (var i = 0; i <= 10; i++)
            {
                suit.PushFrame(EntityTestWorlds.Frame(2.0 + i * 0.1, 1f));
                other.PushFrame(EntityTestWorlds.Frame(2.0 + i * 0.1, 1f));
            }
            var clipsBefore = scene.world.animation.sceneAnimationClips.Count;
            panel.ToggleRecord();
            // Waits for both conditions together, so the clip asserts do not run while only one of
            // them holds.
            await SimulatedDesk.WaitUntil(() => !ScenePresenter.instance.IsRecording && scene.world.animation.sceneAnimationClips.Count > clipsBefore);

            var clip = Assert.IsType<ActorClip>(scene.world.animation.sceneAnimationClips.Last());
            // Three decimal places of tolerance allow for floating-point sums such as 2.0 + 10 *
            // 0.1.
            Assert.Equal(1.0, clip.GetDuration().GetSeconds(), 3);
            Assert.Same(actor, clip.mainTarget.component.entity);
            Assert.NotNull(ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(clip.guid));

            panel.ToggleRecord();                      // a take stopped before any frame arrived: nothing is kept, the popup says why
            panel.ToggleRecord();                      // (past the calibration recommendation)
            await SimulatedDesk.WaitUntil(() => ScenePresenter.instance.IsRecording);
            panel.ToggleRecord();
            // Each check in the wait runs a frame, so work queued for the frame loop, such as
            // showing the popup, gets its turn.
            await SimulatedDesk.WaitUntil(() => { UnityPlayerLoop.RunFrame(0.02f); return errors.IsVisible; });
            Assert.StartsWith("Nothing was recorded", errors.ErrorDescription);
            // Still exactly one more clip than before the first take, so the empty take added
            // none.
            Assert.Equal(clipsBefore + 1, scene.world.animation.sceneAnimationClips.Count);
            Assert.True(panel.ShowRecordStartButton);

            StudioRuntimeUnity.CloseScene(scene.sceneId);   // with the scene view there: the recorded clip's isolation ends
            Object.DestroyImmediate(panelObject);
            Object.DestroyImmediate(root);
            await StudioRuntimeUnity.StopDeviceServices();
        }
    }
}
