/*
 * Drives the HTTP command API started by StudioRuntimeUnity. Each request carries the configured
 * key in its JSON body. A calibrate request with no open scene gets 409 Conflict, and a wrong key
 * gets 401 Unauthorized and starts nothing. With a scene, a paired actor and the UI panels in
 * place, calibrate and recording start/stop act on the open scene. The port, key and recording
 * countdown are set on the player prefs before StartCommandApi, and the test stops the API and
 * destroys its objects at the end.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.RecordedClipRatingPanel;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Entities.Animation.Actions.LiveActions;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.RecordingPanelView;
using Studio2.Tests.Actors;
using Studio2.Tests.Entities;
using Studio2.Tests.UI;
using Stubs.Servers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Capture
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class CommandApiTests
    {
        [Fact]
        public async Task Requests_calibrate_and_record_a_named_clip_in_the_open_scene_and_a_wrong_key_or_no_open_scene_is_refused()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            var options = StudioRuntimeUnity.playerPrefs.studioSettingsOptions;
            options.commandApiPort.Value = UpdateServer.GetFreePort();   // as the settings options panel sets them
            options.commandApiKey.Value = "k3y";
            options.recordingCountdown.Value = 0;
            StudioRuntimeUnity.StartCommandApi();
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{options.commandApiPort.Value}/") };
            // Posts the JSON body to the command path relative to BaseAddress and returns only the
            // status code.
            Func<string, string, Task<HttpStatusCode>> post = async (command, json) => (await http.PostAsync(command, new StringContent(json))).StatusCode;

            Assert.Equal(HttpStatusCode.Conflict, await post("calibrate", "{\"key\":\"k3y\"}"));   // no scene is open

            var ui = UnityHost.NewInactive("Studio");
            // The color manager gets a config with a new ColorTheme through its private _config
            // field before the object is activated.
            UnityHost.SetField(ui.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = new ColorTheme() });
            ui.AddComponent<CalibrationRecommendationPanel>();
            ui.AddComponent<RecordedClipRatingPanel>();
            ui.AddComponent<UserRatingPanel>();
            ui.AddComponent<ErrorPopupPanel>();
            var overlay = ui.AddComponent<CalibrationOverlayPanel>();
            ui.SetActive(true);
            var panels = UnityHost.NewInactive("Panels");
            panels.AddComponent<CalibrationHandler>();
            RecordingPanelTests.AddRecordingPanel(panels);
            panels.SetActive(true);
            var scene = host.OpenScene("CommandApi");
            var newton = CalibrationHandlerTests.AddActor(scene, "SP-C");
            var suit = scene.world.animation.sceneLiveActions.OfType<BodyCaptureLiveAction>().Single();

            Assert.Equal(HttpStatusCode.Unauthorized, await post("calibrate", "{\"key\":\"1234\"}"));
            // Frames run after the refused request to show that it started no calibration.
            for (var i = 0; i < 5; i++)
                UnityPlayerLoop.RunFrame(0.02f);
            Assert.False(overlay.IsVisible);
            Assert.False(newton.isCalibrated);

            // The overlay is waited for twice: first until it appears, then until it closes, which
            // marks the end of the calibration.
            Assert.Equal(HttpStatusCode.OK, await post("calibrate", "{\"key\":\"k3y\",\"countdownDelay\":1}"));
            CalibrationHandlerTests.RunFramesUntil(() => overlay.IsVisible);
            CalibrationHandlerTests.RunFramesUntil(() => !overlay.IsVisible);
            Assert.True(newton.isCalibrated);

            // Counting the clips first lets the stop check wait for a new clip rather than for any
            // clip.
            var clipsBefore = scene.world.animation.sceneAnimationClips.Count;
            Assert.Equal(HttpStatusCode.OK, await post("recording/start", "{\"key\":\"k3y\",\"filename\":\"Take from curl\"}"));
            CalibrationHandlerTests.RunFramesUntil(() => ScenePresenter.instance.IsRecording);
            // Eleven frames, from 2.0 s to 3.0 s at 0.1 s apart, give the recording data to
            // capture.
            for (var i = 0; i <= 10; i++)
                suit.PushFrame(EntityTestWorlds.Frame(2.0 + i * 0.1, 1f));
            Assert.Equal(HttpStatusCode.OK, await post("recording/stop", "{\"key\":\"k3y\",\"backToLive\":true}"));
            // Stopping completes over later frames: the test runs frames until recording has ended
            // and a clip was added, and the newest clip must carry the filename from the start
            // request.
            CalibrationHandlerTests.RunFramesUntil(() => !ScenePresenter.instance.IsRecording && scene.world.animation.sceneAnimationClips.Count > clipsBefore);
            Assert.Equal("Take from curl", scene.world.animation.sceneAnimationClips.Last().name);

            StudioRuntimeUnity.StopCommandApi();
            Object.DestroyImmediate(panels);
            Object.DestroyImmediate(ui);
        }
    }
}
