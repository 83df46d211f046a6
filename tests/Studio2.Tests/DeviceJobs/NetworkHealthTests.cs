/*
 * Checks that a body-capture live action reports as its input quality the percentage of streamed
 * frames it actually received. A helper pushes numbered frames and skips a regular share of them.
 */
using Entities;
using Entities.Animation.Actions.LiveActions;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    /// <summary>G4: the network health a device's diagnostics entry shows is the share of its frames that arrive.</summary>
    public class NetworkHealthTests
    {
        private static BodyCaptureLiveAction StreamFrames(int count, int dropEvery)
        {
            var suit = new BodyCaptureLiveAction("Suit", "SP-1", new Entity("Suit"));
            for (var frame = 0; frame < count; frame++)
            {
                // With dropEvery 4 the skipped indices are 3, 7, 11 and so on, so 300 frames push
                // 225, and the expected quality is 225/300 = 75. Zero turns dropping off, which
                // also keeps the modulo from dividing by zero.
                if (dropEvery > 0 && frame % dropEvery == dropEvery - 1)
                {
                    continue;
                }

                suit.PushFrame(new LiveInputFrame(new TimeLong(frame, 100d)));
            }

            return suit;
        }

        [Fact]
        public void EveryFrameArrivingIsFullHealth()
        {
            Assert.Equal(100, StreamFrames(300, 0).inputProcessRate.quality);
        }

        [Fact]
        public void LostFramesLowerTheHealthByTheirShare()
        {
            Assert.Equal(75, StreamFrames(300, 4).inputProcessRate.quality);
        }

        [Fact]
        public void OneFrameIsNoHealthYet()
        {
            Assert.Equal(0, StreamFrames(1, 0).inputProcessRate.quality);
        }
    }
}
