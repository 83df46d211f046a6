/*
 * Records a 2 s walk from a suit paired to an actor through its Newton component, then works with
 * the foot-lock segments of the clip's body layer through a hosted LacsTimelineView. One test
 * checks that segments added, undone, moved and resized in the view are written into the clip's
 * locomotion curves and stay inside the clip. The other checks that, with the locomotion filter
 * on, foot-lock gizmo lines start at the actor's feet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Pipeline;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using EntityTypes;
using EntityTypes.Enums;
using DeviceLibrary;
using Studio2.Scripts.UI.ColorManagement;
using EntityTypes.LiveInputFrames;
using Assets.Studio2.Scripts.Views.SceneView;
using Studio2.Tests.Actors;
using Studio2.Tests.Capture;
using Studio2.Tests.UI;
using StudioCore;
using StudioRuntimes;
using UnityPlayerLoop = UnityEngine.UnityPlayerLoop;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Timeline
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class LocomotionTimelineTests
    {
        /// <summary>A walk of 2 s: the left foot stands for the first second then steps, the right foot steps then stands.</summary>
        private static LiveInputFrame WalkFrame(int i)
        {
            // Frame i is stamped 10.0 + 0.1·i s. Frames 0 to 20 therefore span 2 s, and their clip
            // times run from 0 to 2.0 s.
            var frame = new LiveInputFrame(new TimeLong(10.0 + i * 0.1));
            frame.bones["Hips"] = new BonePose(new Vector3(0f, 0.9f, 0f), Quaternion.Identity);
            // The left foot stays at x = 0 up to frame 10 and then moves 0.1 per frame, so its
            // only lock starts at 0.0 s. The right foot moves until frame 10, reaching x = 1, and
            // then stays, so its lock starts at 1.0 s.
            frame.bones[BaseLayer.LeftFoot] = new BonePose(new Vector3(i <= 10 ? 0f : (i - 10) * 0.1f, -0.42f, 0f), Quaternion.Identity);
            frame.bones[BaseLayer.RightFoot] = new BonePose(new Vector3(i <= 10 ? i * 0.1f : 1f, -0.42f, 0.2f), Quaternion.Identity);
            return frame;
        }

        private static async Task<(IStudioScene scene, ActorClip clip, Entity actor)> RecordWalk(ActorSceneHost host)
        {
            var scene = host.OpenScene("E4");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            var suitComponent = suitEntity.AddComponent(new SmartsuitProComponent("SP-4"));
            scene.world.AddEntity(suitEntity);
            var suit = new BodyCaptureLiveAction("Suit", "SP-4", suitEntity);
            scene.world.animation.sceneLiveActions.Add(suit);
            UnityPlayerLoop.RunFrame(0.02f);   // the scene view mirrors new entities on the main thread
            var newton = actor.GetComponent<NewtonComponent>();
            // The Newton component is paired with the suit so the recording drives the actor.
            scene.NewtonPairingBundledCommands(new List<ICommand> { new PairNewtonWithBodyCaptureCommand(scene.world, newton, suitComponent) }, newton);

            await scene.worldAnimatorController.Record(TimeLong.zero, "Walk", new RecordingContext());
            for (var i = 0; i <= 20; i++)
                suit.PushFrame(WalkFrame(i));
            var clip = (ActorClip)await scene.worldAnimatorController.StopRecording(TimeLong.zero, null, false, true);
            UnityPlayerLoop.RunFrame(0.02f);
            return (scene, clip, actor);
        }

        private static LacsTimelineView HostTimeline()
        {
            var timelineObject = UnityHost.NewInactive("LacsTimeline");
            // The color manager gets a theme, and every scene element type and input device gets
            // an icon key, so that lookups made while the recording adds items find an entry.
            UnityHost.SetField(timelineObject.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = new ColorTheme() });
            var icons = new StudioIconManagerConfig();   // the outliner items the recording adds read their icons
            foreach (SceneElementType type in Enum.GetValues(typeof(SceneElementType)))
                icons.SceneEntryTypes[type] = null;
            foreach (InputDevices device in Enum.GetValues(typeof(InputDevices)))
                icons.deviceIcons.inputDeviceIconsSmall[device] = null;
            UnityHost.SetField(timelineObject.AddComponent<StudioIconManager>(), "config", icons);
            new SceneOutlinerPresenter(new OutlinerList());
            var gizmos = timelineObject.AddComponent<LocomotionFootGizmosDrawerController>();
            var view = timelineObject.AddComponent<LacsTimelineView>();
            // The gizmo drawer is assigned before activation, so the view has it when it starts.
            UnityHost.SetField(view, "footGizmosDrawerController", gizmos);
            timelineObject.SetActive(true);
            return view;
        }

        private static List<double> FootLockStarts(BaseLayer layer, Foot foot)
        {
            // Locomotion curves are regenerated from the layer itself, so these start times come
            // from the clip's data and not from the view. They are rounded to milliseconds.
            layer.GenerateLocomotionCurves(out var left, out var right);
            var curve = (FloatCurve)(foot == Foot.Left ? left : right);
            return new BooleanCurveSegmentManager(curve, layer).GenerateSegments().Select(s => System.Math.Round(s.startKey.time.GetSeconds(), 3)).ToList();
        }

        [Fact]
        public async Task E4_a_foot_lock_segment_added_on_the_timeline_is_in_the_recorded_clips_locomotion_data()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            var view = HostTimeline();
            var (scene, clip, _) = await RecordWalk(host);

            var layer = Assert.Single(view.Layers);      // the body layer of the active recorded clip
            Assert.Equal(clip.GetBodyLayer().guid, layer.guid);
            Assert.Equal(new[] { 1.0 }, view.GetSegments(layer, Foot.Right).Select(s => System.Math.Round(s.startKey.time.GetSeconds(), 3)));

            // The segment added at 0.3 s ends at 0.5 s, as asserted below.
            view.AddFootLockSegment(layer, Foot.Right, new TimeLong(0.3));
            view.AddFootLockSegment(layer, Foot.Right, new TimeLong(5.0));   // past the clip's end: nothing added

            Assert.Equal(new[] { 0.3, 1.0 }, FootLockStarts(clip.GetBodyLayer(), Foot.Right));
            Assert.Equal(new[] { 0.5, 2.0 }, view.GetSegments(layer, Foot.Right).Select(s => System.Math.Round(s.endKey.time.GetSeconds(), 3)));
            Assert.Equal(new[] { 0.0 }, FootLockStarts(clip.GetBodyLayer(), Foot.Left));
            // Undo removes only the added segment, leaving the recorded lock at 1.0 s.
            Assert.True(scene.Undo());
            Assert.Equal(new[] { 1.0 }, FootLockStarts(clip.GetBodyLayer(), Foot.Right));

            // the whole segment dragged, then dragged and resized past the clip's ends: it stays inside the clip
            string Right() => string.Join(" ", view.GetSegments(layer, Foot.Right).Select(s => $"{s.startKey.time.GetSeconds():0.0}-{s.endKey.time.GetSeconds():0.0}"));
            // Each drag moves the first right-foot segment by the offset on the given handle side.
            void Drag(float offset, ResizeHandlerSide side) =>
                view.EditFootLockSegment(layer, new SegmentEditRequestEventArgs(EditAction.Move, Foot.Right, view.GetSegments(layer, Foot.Right)[0], offset, side));
            // After the undo the segment spans 1.0–2.0. Moving it by −0.3 gives 0.7–1.7. Moving it
            // by +1 would give 1.7–2.7, but it is pushed back to 1.0–2.0 and keeps its length.
            // Dragging the left handle by −5 stops at the clip start, giving 0.0–2.0.
            Drag(-0.3f, ResizeHandlerSide.Both);
            Assert.Equal("0.7-1.7", Right());
            Drag(1f, ResizeHandlerSide.Both);
            Assert.Equal("1.0-2.0", Right());
            Drag(-5f, ResizeHandlerSide.Left);
            Assert.Equal("0.0-2.0", Right());

            // Destroyed outside a finally block, so a failed assertion leaves the view in place.
            Object.DestroyImmediate(view.gameObject);
        }
   
        [Fact]
        public async Task D6_with_the_locomotion_filter_on_the_foot_lock_gizmos_mark_where_the_actors_feet_stand()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            var view = HostTimeline();
            var (scene, clip, actor) = await RecordWalk(host);
            // The player preference that shows foot-lock gizmos is turned on before the filter is
            // applied.
            StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.Value = true;

            scene.RequestSetLocomotionFilter(clip, true);                                  // as the body filters' locomotion toggle does
            // The body layer's post-processing is requested over a default time range.
            scene.postProcessController.ChangeRequest(clip.GetBodyLayer(), new TimeRangeLong());
            Assert.True(StudioUIManager.config.ClipLocomotionFilter.Value.State);
            UnityPlayerLoop.RunFrame(0.02f);
            UnityPlayerLoop.RunFrame(0.02f);                                                // the feet stood still between two frames

            foreach (var footName in new[] { BaseLayer.LeftFoot, BaseLayer.RightFoot })
            {
                var foot = actor.GetSelfAndDescendants().First(e => e.name == footName).transform.position.ConvertToUnity();
                // Each foot must have a gizmo line that starts exactly at its world position and
                // ends higher up.
                Assert.Contains(GizmoDrawer.Lines.Values, line => line.From == foot && line.To.y > foot.y);
            }

            Object.DestroyImmediate(view.gameObject);
        }
    }
}
