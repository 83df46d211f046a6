/*
 * Checks that the locomotion post-process indicator follows the scene's post-process controller. A
 * change request marks it processing, a time change during playback keeps it waiting, and a time
 * change while paused ends processing. onValueChanged fires three times across loading, waiting
 * and finishing. Once unloaded from the scene, the indicator no longer reacts to change requests.
 */
using Assets.Studio2.Scripts.Views.CenterPanelView;
using Entities.Animation;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;
using GarmeDor.models.ValueObjects;
using Studio2.Tests.UI;
using StudioRuntimes;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Capture
{
    [Collection("Unity")]
    public class LocomotionProcessingTests
    {
        [Fact]
        public void The_processing_indicator_shows_while_playback_defers_a_foot_lock_edit_and_hides_when_playback_pauses()
        {
            var scene = new StudioScene(new SceneId("lacs"), new ProjectId("p"), new World("Locomotion"));
            // A suit layer covering 0 to 2 seconds, which the change requests below refer to.
            var layer = new BaseLayer { role = LayerRole.Suit, range = new TimeRangeLong(TimeLong.zero, new TimeLong(2.0)) };
            var indicatorObject = UnityHost.NewInactive("LocomotionProcessing");
            var indicator = indicatorObject.AddComponent<LocomotionPostProcessProgressIndicator>();
            indicatorObject.SetActive(true);
            var refreshes = 0;
            indicator.onValueChanged += (_, _) => refreshes++;
            indicator.SetOnSceneLoaded(scene);                      // as CenterPanel does when the scene loads

            // A zero-length range at 0.5 s on the suit layer is enough to start a deferred change.
            scene.postProcessController.ChangeRequest(layer, new TimeRangeLong(new TimeLong(0.5), new TimeLong(0.5)), false);
            Assert.True(indicator.IsProcessing);
            // The second argument says whether playback is running; while it is true the edit
            // stays pending.
            scene.postProcessController.CurrentTimeChanged(new TimeLong(0.6), true);    // still playing: still waiting
            Assert.True(indicator.IsProcessing);
            scene.postProcessController.CurrentTimeChanged(new TimeLong(0.7), false);   // paused: processed
            Assert.False(indicator.IsProcessing);
            // The refresh count is checked after a frame runs.
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal(3, refreshes);                             // loaded, waiting, done

            indicator.SetOnSceneUnloaded();
            // After unloading, a new change request does not reach the indicator, so it stays not
            // processing.
            scene.postProcessController.ChangeRequest(layer, new TimeRangeLong(), false);
            Assert.False(indicator.IsProcessing);
            Object.DestroyImmediate(indicatorObject);
        }
    }
}
