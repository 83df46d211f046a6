using System;
using Entities.Helper;

namespace Entities.Animation
{
    /// <summary>A part of a layer or clip changed and views and filters should catch up over <see cref="range"/>.</summary>
    public class ChangeRequestEventArgs : EventArgs
    {
        public ChangeRequestEventArgs(TimeRangeLong range)
        {
            this.range = range;
        }

        /// <summary>
        /// The time span that views and filters should recompute; fixed at construction.
        /// </summary>
        public TimeRangeLong range { get; }
    }
}
