using System;
using EntityTypes;

namespace Entities.Helper.Clock
{
    /// <summary>A source of frame ticks; each tick carries the real time elapsed since the previous one.</summary>
    public interface IClock
    {
        event EventHandler<TimeLong> onTick;
    }
}
