using System;
using System.Collections.Generic;
using System.Linq;
using EntityTypes;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>
    /// How many of the frames a device sends arrive: the frames seen over the last second, against those the
    /// device's frame period (the median gap between frames, which jitter and a few lost packets do not move)
    /// would have sent. Lost packets lower it.
    /// </summary>
    public class ProcessRate
    {
        private static readonly long WindowTicks = TimeLong.TicksPerSecond;

        private readonly Queue<long> _frameTicks = new Queue<long>();
        private long _lastFrameTicks;

        /// <summary>Percent (0-100) of the expected frames that arrived in the last second; 0 before two frames.</summary>
        public int quality { get; private set; }

        public void RegisterFrame(TimeLong time)
        {
            if (_frameTicks.Count > 0 && time.ticks <= _lastFrameTicks)
            {
                return;
            }

            _frameTicks.Enqueue(time.ticks);
            _lastFrameTicks = time.ticks;
            while (_frameTicks.Count > 1 && time.ticks - _frameTicks.Peek() > WindowTicks)
            {
                _frameTicks.Dequeue();
            }

            if (_frameTicks.Count < 2)
            {
                quality = 0;
                return;
            }

            var gaps = _frameTicks.Zip(_frameTicks.Skip(1), (a, b) => b - a).OrderBy(g => g).ToList();
            var framePeriod = gaps[gaps.Count / 2];
            var expectedGaps = (double)(time.ticks - _frameTicks.Peek()) / framePeriod;
            quality = (int)Math.Round(Math.Min(1d, gaps.Count / expectedGaps) * 100d);
        }
    }
}
