/*
 * Drives the playback speed popup's slider against a real open scene. Each slider step maps to a
 * multiplier, which is shown as text and, through the handler the test attaches to
 * onPlaybackSpeedChanged, set on the world animator. The test also checks that each slider move
 * raises onValueChanged for the popup's text, and that Escape, with a ShortcutsManager present,
 * hides the popup. Device and scene services start first and stop at the end.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Tests.Devices;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Capture
{
    [Collection("Unity")]
    public class PlaybackSpeedTests
    {
        [Fact]
        public async Task E3_speed_slider_sets_the_open_scenes_playback_speed_and_escape_closes_the_popup()
        {
            await SimulatedDesk.StartDeviceServicesOnFreePorts();
            StudioRuntimeUnity.StartSceneServices();
            // A fresh GUID in the scene id keeps each run's scene distinct.
            var scene = StudioRuntimeUnity.sceneManager.OpenScene(new SceneId("e3-" + Guid.NewGuid()), new ProjectId("p"), "E3");
            var shortcutsObject = new GameObject("Shortcuts");
            shortcutsObject.AddComponent<ShortcutsManager>();
            var panelObject = UnityHost.NewInactive("PlaybackSpeedPanel");
            var panel = panelObject.AddComponent<PlaybackSpeedFloatingPanel>();
            var slider = panelObject.AddComponent<Slider>();
            // With maxValue 6 the slider has positions 0 to 6. The asserts expect step 4 to give
            // 2x and step 1 to give 1/4x, which fits one doubling per step (1/4, 1/2, 1, 2).
            slider.maxValue = 6;   // one step per allowed multiplier, as in the scene
            panelObject.SetActive(true);
            slider.onValueChanged.AddListener(panel.OnSliderValueChanged);   // the slider's binding in the scene
            // what PlaybackPanel does with the panel's event (PlaybackPanelTests host it)
            panel.onPlaybackSpeedChanged += (_, multiplier) => StudioRuntimeUnity.worldAnimator.Value.PlaybackSpeedMultiplier = multiplier;
            UnityPlayerLoop.RunFrame(0.02f);

            var textRefreshes = 0;
            panel.onValueChanged += (_, _) => textRefreshes++;
            // The popup is opened before the slider moves, so it is visible when Escape is tested
            // below.
            panel.OpenFloatingPanel();
            slider.value = 4;
            Assert.Equal("2x", panel.PlaybackSpeedText);
            Assert.Equal(2f, scene.worldAnimatorController.PlaybackSpeedMultiplier);
            slider.value = 1;
            Assert.Equal("1/4x", panel.PlaybackSpeedText);
            Assert.Equal(0.25f, scene.worldAnimatorController.PlaybackSpeedMultiplier);
            Assert.Equal(2, textRefreshes);   // the popup's text is read again while the slider is dragged

            // Escape is held across one frame and released, and then visibility is checked.
            Input.PressKey(KeyCode.Escape);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(KeyCode.Escape);
            Assert.False(panel.IsVisible);

            Object.DestroyImmediate(panelObject);
            Object.DestroyImmediate(shortcutsObject);
            StudioRuntimeUnity.CloseScene(scene.sceneId);
            await StudioRuntimeUnity.StopDeviceServices();
        }
    }
}
