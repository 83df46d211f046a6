/*
 * Stores a start and end animation time and serializes only those two fields. It also gives the
 * range's length, an inclusive containment test and a union that covers both ranges.
 */
using EntityTypes;
using Newtonsoft.Json;

namespace Entities.Helper
{
    /// <summary>A span of animation time from start to end.</summary>
    public struct TimeRangeLong
    {
        [JsonProperty]
        public TimeLong start;
        [JsonProperty]
        public TimeLong end;

        public TimeRangeLong(TimeLong start, TimeLong end)
        {
            this.start = start;
            this.end = end;
        }

        [JsonIgnore]
        public TimeLong duration => end - start;

        /// <summary>
        /// An inverted range, where end comes before start, has a negative duration but zero here.
        /// </summary>
        [JsonIgnore]
        public TimeLong nonNegativeDuration => TimeLong.Max(TimeLong.zero, end - start);

        public bool Contains(TimeLong time) => time >= start && time <= end;

        public TimeRangeLong Union(TimeRangeLong other) => new TimeRangeLong(TimeLong.Min(start, other.start), TimeLong.Max(end, other.end));
    }
}
