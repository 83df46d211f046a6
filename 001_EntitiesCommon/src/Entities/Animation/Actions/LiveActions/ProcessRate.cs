using System;
using System.Collections.Generic;
using EntityTypes;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>
    /// How many of the frames a device sends arrive: the frames seen over the last second of device time, against
    /// those the device's own frame period (its shortest observed gap) would have sent. Lost packets lower it.
    /// </summary>
    public class ProcessRate
    {
        private static readonly long WindowTicks = TimeLong.TicksPerSecond;

        private readonly Queue<long> _frameTicks = new Queue<long>();
        private long _framePeriodTicks = long.MaxValue;
        private long _lastFrameTicks;

        /// <summary>Percent (0-100) of the expected frames that arrived in the last second; 0 before two frames.</summary>
        public int quality { get; private set; }

        public void RegisterFrame(TimeLong time)
        {
            if (_frameTicks.Count > 0)
            {
                var gap = time.ticks - _lastFrameTicks;
                if (gap <= 0)
                {
                    return;
                }

                _framePeriodTicks = Math.Min(_framePeriodTicks, gap);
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

            var span = time.ticks - _frameTicks.Peek();
            var expectedGaps = (double)span / _framePeriodTicks;
            quality = (int)Math.Round(Math.Min(1d, (_frameTicks.Count - 1) / expectedGaps) * 100d);
        }
    }
}
