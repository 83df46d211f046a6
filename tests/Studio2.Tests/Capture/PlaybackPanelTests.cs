/*
 * Drives the playback panel with keyboard shortcuts in an opened scene that holds two recorded
 * clips of 1.0 and 2.0 seconds. Switching the active clip changes the max time the panel shows,
 * and space toggles playback of whichever clip is active. Repeated shift+up presses raise the
 * speed in steps until it stops at a cap. SetAnimationTime is then checked against the current
 * time text. The speed popup panel and the playback bar are built by hand and wired through
 * private fields before activation.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Views.PlaybackView.UI;
using Studio2.Tests.Actors;
using Studio2.Tests.Export;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Capture
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class PlaybackPanelTests
    {
        /// <summary>The keys held together in a frame, as the user gives a shortcut.</summary>
        internal static void PressKeys(params KeyCode[] keys)
        {
            // Every key goes down before a single frame runs, so the frame sees them held
            // together. Release happens in a second frame, so each call is one full press and
            // repeated calls count as separate presses; the four shift+up calls below depend on
            // that.
            foreach (var key in keys)
                Input.PressKey(key);
            UnityPlayerLoop.RunFrame(0.02f);
            foreach (var key in keys)
                Input.ReleaseKey(key);
            UnityPlayerLoop.RunFrame(0.02f);
        }

        [Fact]
        public async Task E3_space_plays_the_active_clip_also_after_switching_clips_and_the_speed_stays_within_its_steps()
        {
            // await using disposes the host when the test ends, after the objects below are
            // destroyed.
            await using var host = new ActorSceneHost();
            await host.Start();
            // The speed popup panel exists before the playback bar, for the bar's hook to open.
            var speedObject = UnityHost.NewInactive("PlaybackSpeedPanel");
            speedObject.AddComponent<PlaybackSpeedFloatingPanel>();
            speedObject.SetActive(true);
            // the playback bar as the scene holds it: its head slider and the hook that opens the speed popup
            var panelObject = UnityHost.NewInactive("PlaybackPanel");
            var head = panelObject.AddComponent<PlaybackHead>();
            UnityHost.SetField(head, "slider", panelObject.AddComponent<Slider>());
            var speedHook = panelObject.AddComponent<FloatingPanelHookOnRequest>();
            // The hook is tied to the speed panel's identity, matching the panel created above.
            UnityHost.SetField(speedHook, "panelIdentity", FloatingPanelIdentity.TIMELINE_PLAYBACK_SPEED_PANEL);
            var panel = panelObject.AddComponent<PlaybackPanel>();
            UnityHost.SetField(panel, "_playbackHead", head);
            UnityHost.SetField(panel, "_playbackSpeedPanelHook", speedHook);
            panelObject.SetActive(true);
            var scene = host.OpenScene("E3");
            var suit = RecordedTakes.AddActorWithSuit(scene, out _);
            UnityPlayerLoop.RunFrame(0.02f);
            // The recorded lengths, 1.0 and 2.0 seconds, are what MaxTimeStr shows as "1.00" and
            // "2.00".
            var walk = await RecordedTakes.Record(scene, "Walk", 1.0, suit);
            var run = await RecordedTakes.Record(scene, "Run", 2.0, suit);
            UnityPlayerLoop.RunFrame(0.02f);                  // the outliner mirrors the new clips

            ScenePresenter.instance.SetActiveClip(ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(walk.guid));
            // With a clip active the panel is expected to show.
            Assert.True(panel.ShowPanel);
            Assert.Equal("1.00", panel.MaxTimeStr);
            PressKeys(KeyCode.Space);
            Assert.True(panel.IsPlaying);
            PressKeys(KeyCode.Space);
            Assert.False(panel.IsPlaying);

            ScenePresenter.instance.SetActiveClip(ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(run.guid));
            Assert.Equal("2.00", panel.MaxTimeStr);
            PressKeys(KeyCode.Space);
            Assert.True(panel.IsPlaying);
            panel.Pause();

            // Four doublings from 1x would give 2x, 4x, 8x and then 16x, so the fourth press tests
            // the cap.
            for (var i = 0; i < 4; i++)
                PressKeys(KeyCode.LeftShift, KeyCode.UpArrow);
            Assert.Equal("8x", panel.PlaybackSpeed);           // 1x doubled up to the highest step, not past it
            // With the 2.0-second Run clip active, 0.5 is expected to read as "1.00", half of the
            // clip's length.
            panel.SetAnimationTime(0.5f);
            Assert.Equal("1.00", panel.CurrentTimeStr);
            // Both hand-built objects are destroyed at once, before the host is disposed.
            Object.DestroyImmediate(panelObject);
            Object.DestroyImmediate(speedObject);
        }
    }
}
