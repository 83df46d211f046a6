/*
 * Tests two undoable scene edits. The first pairs a suit with an actor's NewtonComponent through
 * the bundled pairing command. It then checks that the pairing is visible from both sides, that
 * exactly one Pair event carries a live clip targeting the actor, and that pushed frames drive the
 * Hips. A single Undo must revert all of it. The second builds foot-position curves on a suit base
 * layer and derives foot-lock segments from them. It adds, resizes and removes segments through
 * the scene and then walks them back with Undo and with the foot-lock revert.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Events.LiveInputEvents;
using Entities.Helper;
using Entities.Persistence;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using EntityTypes;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using Xunit;

namespace Studio2.Tests.Entities
{
    public class PairingAndFootLockTests
    {
        [Fact]
        public void Pairing_a_suit_is_one_undoable_step_that_drives_the_actor_and_reports_its_live_clip()
        {
            var scene = EntityTestWorlds.CreateSceneWithActorAndSuit("SP-7", out var actor, out var suitComponent, out var suit);
            var world = scene.world;
            var events = new List<PairStatusEventArg>();
            // Every pair status event is kept, so the test can demand a single event on pairing
            // and read the last one after the undo.
            world.onPairStatusUpdated += (_, e) => events.Add(e);
            var newton = actor.GetComponent<NewtonComponent>();

            // A one-command bundle; the single Undo below shows the whole bundle is recorded as
            // one step.
            scene.NewtonPairingBundledCommands(new List<ICommand> { new PairNewtonWithBodyCaptureCommand(world, newton, suitComponent) }, newton);

            Assert.True(newton.TryGetPairedBodyCapture(out var paired));
            Assert.Same(suitComponent, paired.device);
            Assert.True(world.IsLiveActionManuallyPaired(suit, out var pairedNewton));
            Assert.Same(newton, pairedNewton);
            var pair = Assert.Single(events);
            Assert.Equal(PairStatusEventArg.EventType.Pair, pair.isPaired);
            Assert.True(pair.liveClip.TryGetMainTargetEntity(out Entity target));
            Assert.Same(actor, target);

            suit.PushFrame(EntityTestWorlds.Frame(0.0, 0.9f));
            // Frame(0.0, 0.9f) places the hips at Y 0.9, and actor.children[0] is the actor's
            // first child, so the pushed frame reaches the paired actor.
            Assert.Equal(0.9f, actor.children[0].transform.localPosition.Y, 3);
            Assert.True(newton.NeedsCalibration());   // live suit, not calibrated yet

            // Undo returns true only when a step was undone.
            Assert.True(scene.Undo());
            Assert.False(newton.TryGetPairedBodyCapture(out _));
            Assert.Null(suit.pairedTarget);
            Assert.Equal(PairStatusEventArg.EventType.Unpair, events.Last().isPaired);
        }

        [Fact]
        public void Foot_lock_segments_are_added_moved_and_removed_as_undoable_key_edits()
        {
            var world = new World("Feet");
            var scene = new StudioScene(new SceneId("s"), new ProjectId("p"), world);
            // The layer spans 0 to 2 s, matching the last key time written below.
            var layer = new BaseLayer { role = LayerRole.Suit, range = new TimeRangeLong(TimeLong.zero, new TimeLong(2.0)) };
            var foot = layer.action.baseFCurves.GetOrAddCurve<Vector3Curve>(AnimationClip.GetCurvePath(BaseLayer.LeftFoot, AnimationClip.PositionProperty));
            // Keys fall every 0.1 s; x stays 0 up to i = 10 (1.0 s), then grows by 0.1 per key, so
            // i = 15 at 1.5 s gives x = 0.5.
            for (var i = 0; i <= 20; i++)   // planted for the first second, then moving 1 m/s
                foot.AddKey(new TimeLong(i * 0.1), new System.Numerics.Vector3(i <= 10 ? 0f : (i - 10) * 0.1f, 0f, 0f));
            var rightFoot = layer.action.baseFCurves.GetOrAddCurve<Vector3Curve>(AnimationClip.GetCurvePath(BaseLayer.RightFoot, AnimationClip.PositionProperty));
            rightFoot.AddKey(TimeLong.zero, System.Numerics.Vector3.Zero);   // planted throughout
            rightFoot.AddKey(new TimeLong(2.0), System.Numerics.Vector3.Zero);

            // Only the left foot curve is kept; it is cast to FloatCurve because the segment
            // manager works on float curves.
            layer.GenerateLocomotionCurves(out var left, out _);
            var manager = new BooleanCurveSegmentManager((FloatCurve)left, layer);
            // The planted stretch of the left foot becomes the only segment, from 0 to 1.0 s.
            var generated = Assert.Single(manager.GenerateSegments());
            Assert.Equal(0.0, generated.startKey.time.GetSeconds(), 3);
            Assert.Equal(1.0, generated.endKey.time.GetSeconds(), 3);

            // The manager call only yields the edit in add; passing it to EditBoolCurve applies it
            // to the scene, where it can be undone.
            manager.AddSegment(out var add, new TimeLong(1.5));
            scene.EditBoolCurve(layer.action, manager.GetCurve(), add);
            Assert.Equal(2, manager.GenerateSegments().Count);

            // The new segment ends at 1.7 s, as the values after the undos show, so moving its
            // right handle by 0.1 s brings its end to 1.8 s.
            manager.MoveSegment(out var move, manager.GenerateSegments()[1], new TimeLong(0.1), ResizeHandlerSide.Right);
            scene.EditBoolCurve(layer.action, manager.GetCurve(), move);
            Assert.Equal(1.8, manager.GenerateSegments()[1].endKey.time.GetSeconds(), 3);

            // Removing the first segment (0 to 1.0 s) leaves only the one starting at 1.5 s.
            scene.EditBoolCurve(layer.action, manager.GetCurve(), manager.RemoveSegment(manager.GenerateSegments()[0]));
            Assert.Equal(1.5, Assert.Single(manager.GenerateSegments()).startKey.time.GetSeconds(), 3);

            // The two undos revert the removal and then the move, but not the add, which leaves
            // ends at 1.0 and 1.7 s.
            scene.Undo();
            scene.Undo();
            Assert.Equal(new[] { 1.0, 1.7 }, manager.GenerateSegments().Select(s => System.Math.Round(s.endKey.time.GetSeconds(), 3)));

            // Reverting the foot locks brings back the generated segment alone, ending at 1.0 s.
            scene.RevertLocomotionFootLocks(layer);
            Assert.Equal(1.0, Assert.Single(manager.GenerateSegments()).endKey.time.GetSeconds(), 3);

            scene.Undo();   // the revert of both feet is one step
            Assert.Equal(new[] { 1.0, 1.7 }, manager.GenerateSegments().Select(s => System.Math.Round(s.endKey.time.GetSeconds(), 3)));
        }
    }
}
