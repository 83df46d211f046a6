/*
 * Checks that only frames pushed between Record and StopRecording end up in the recorded clip. The
 * clip must target the paired actor, list a Left Foot shortcut, join the scene's clips and become
 * the active clip. Its Hips position keys must start at zero and evaluate back onto the actor.
 */
using System.Linq;
using System.Numerics;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Animator;
using EntityTypes;
using Xunit;

namespace Studio2.Tests.Entities
{
    public class RecordingTests
    {
        [Fact]
        public async System.Threading.Tasks.Task Recording_live_frames_gives_a_clip_whose_curves_hold_those_frames()
        {
            var world = EntityTestWorlds.CreateWorldWithActor(out var actor, out var suit);
            var animator = new WorldAnimatorController(world);

            suit.PushFrame(EntityTestWorlds.Frame(9.0, 5f)); // before the recording: not kept
            Assert.True(await animator.Record(TimeLong.zero, "Walk", new RecordingContext()));
            suit.PushFrame(EntityTestWorlds.Frame(10.0, 1.0f));
            suit.PushFrame(EntityTestWorlds.Frame(10.5, 1.2f));
            suit.PushFrame(EntityTestWorlds.Frame(11.0, 0.9f));
            // StopRecording hands back the finished clip.
            var clip = await animator.StopRecording(TimeLong.zero, null, false, true);
            suit.PushFrame(EntityTestWorlds.Frame(12.0, 7f)); // after the recording: not kept

            var actorClip = Assert.IsType<ActorClip>(clip);
            Assert.Equal("Walk", clip.name);
            Assert.Same(actor, actorClip.mainTarget.component.entity);
            Assert.Same(actor, actorClip.GetBodyLayer().GetAnimatableTarget(AnimationClip.TargetAnimatableKey).target.component.entity);
            Assert.Contains(actorClip.GetBodyLayer().curveShortcuts, c => c.Label == "Left Foot");
            Assert.Contains(clip, world.animation.sceneAnimationClips);
            Assert.Same(clip, world.activeClip);
            // The kept frames span 10.0 to 11.0 s, a 1.0 s clip.
            Assert.Equal(1.0, clip.GetDuration().GetSeconds(), 3);

            var positions = (Vector3Curve)actorClip.GetBodyLayer().action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath("Hips", AnimationClip.PositionProperty));
            // Frame times 10.0, 10.5 and 11.0 become key times 0.0, 0.5 and 1.0, measured from the
            // first recorded frame.
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, Enumerable.Range(0, positions.keyCount).Select(i => positions.GetKeyTime(i).GetSeconds()));
            Assert.Equal(new[] { 1.0f, 1.2f, 0.9f }, Enumerable.Range(0, positions.keyCount).Select(i => positions.GetKeyValue(i).Y));

            animator.GoTo(new TimeLong(0.25), false);
            // 0.25 s lies halfway between the keys at 0.0 (1.0) and 0.5 (1.2), and the test
            // expects the halfway value 1.1.
            Assert.Equal(1.1f, actor.children[0].transform.localPosition.Y, 3);
        }
    }
}
