/*
 * Records a 2 s take from 21 live frames, then drives WorldAnimatorController by hand with Tick.
 * The test checks playback time under different speed multipliers, wrapping at the clip's end,
 * pausing and frame stepping. It also checks the order of the time and speed events raised along
 * the way.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Animator;
using EntityTypes;
using Xunit;

namespace Studio2.Tests.Entities
{
    public class PlaybackTests
    {
        [Fact]
        public async Task Playback_advances_by_speed_multiplier_raises_time_events_and_wraps_at_the_end()
        {
            var world = EntityTestWorlds.CreateWorldWithActor(out var actor, out var suit);
            var animator = new WorldAnimatorController(world);
            // Recording starts at time zero with no context.
            await animator.Record(TimeLong.zero, "Jump", null);
            // Frames run from 5.0 to 7.0 s, so the take lasts 2 s; the hips height i * 0.1 equals
            // the time into the take, so Y reads 0.5 at 0.5 s.
            for (var i = 0; i <= 20; i++)
                suit.PushFrame(EntityTestWorlds.Frame(5 + i * 0.1, i * 0.1f));
            await animator.StopRecording(TimeLong.zero, null, false, true);

            var updates = new List<(double time, bool playing)>();
            var speeds = new List<float>();
            animator.onTimeUpdated += (_, e) => updates.Add((e.currentTime.GetSeconds(), e.isPlaying));
            animator.onPlaybackSpeedMultiplierChanged += (_, s) => speeds.Add(s);

            animator.Play();
            // At the default multiplier, a 0.5 s tick advances time by exactly 0.5 s.
            animator.Tick(new TimeLong(0.5));
            Assert.Equal(0.5, animator.currentTime.GetSeconds(), 3);
            Assert.Equal(0.5f, actor.children[0].transform.localPosition.Y, 3);

            // Doubling from the default gives 2, the first value onPlaybackSpeedMultiplierChanged
            // reports.
            animator.PlaybackSpeedMultiplier *= 2;
            animator.PlaybackSpeedMultiplier = 3f;                      // not allowed: nearest allowed (2 or 4)
            Assert.Contains(animator.PlaybackSpeedMultiplier, WorldAnimatorController.s_allowedSpeedMultipliers);
            // At multiplier 2, a 0.25 s tick advances 0.5 s, taking time from 0.5 to 1.0.
            animator.PlaybackSpeedMultiplier = 2f;
            animator.Tick(new TimeLong(0.25));
            Assert.Equal(1.0, animator.currentTime.GetSeconds(), 3);

            animator.Tick(new TimeLong(0.75));                          // 1.0 + 1.5 = 2.5 → wraps to 0.5 in a 2 s clip
            Assert.Equal(0.5, animator.currentTime.GetSeconds(), 3);

            animator.Pause();
            animator.Tick(new TimeLong(1.0));                           // paused: time stays
            Assert.Equal(0.5, animator.currentTime.GetSeconds(), 3);

            // Stepping from 0.5 to 0.51 means the test expects a frame step of 0.01 s.
            animator.GoToNextFrame();
            Assert.Equal(0.51, animator.currentTime.GetSeconds(), 3);
            animator.GoToLastFrame();
            animator.GoToNextFrame();                                   // clamped to the end
            Assert.Equal(2.0, animator.currentTime.GetSeconds(), 3);
            // At the clip end normalizedTime is 2.0 / 2.0 = 1.
            Assert.Equal(1f, animator.normalizedTime, 3);

            // The indexes pin the firing order: the second time event is the first tick's 0.5
            // while playing, and the fifth is 0.5 after the pause.
            Assert.Equal((0.5, true), updates[1]);
            Assert.Equal((0.5, false), updates[4]);
            Assert.Equal(2f, speeds[0]);
        }
    }
}
