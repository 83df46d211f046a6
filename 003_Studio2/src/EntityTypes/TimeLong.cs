/*
 * Holds animation time as whole 100 ns ticks in a struct that JSON-serialises only its tick count.
 * Times made from seconds or frames are rounded to the nearest tick. Arithmetic, comparison,
 * equality and hashing all act on the tick count alone, so times from slightly different seconds
 * match once they round to the same tick.
 */
using System;
using Newtonsoft.Json;

namespace EntityTypes
{
    /// <summary>A point in animation time, kept as a whole number of ticks (1 tick = 100 ns).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct TimeLong : IEquatable<TimeLong>, IComparable<TimeLong>
    {
        public const long TicksPerSecond = 10_000_000;
        public const double DefaultFrameRate = 100d;

        public static readonly TimeLong zero = new TimeLong(0L);

        [JsonProperty]
        public readonly long ticks;

        [JsonConstructor]
        public TimeLong(long ticks)
        {
            this.ticks = ticks;
        }

        /// <summary>
        /// The float is widened to double first and keeps its binary error: 0.1f is about
        /// 0.1000000015 s, which is 1,000,000.015 ticks and rounds to 1,000,000.
        /// </summary>
        public TimeLong(float seconds) : this((double)seconds)
        {
        }

        public TimeLong(double seconds)
        {
            // Rounds instead of truncating, so floating-point error just below a whole tick does
            // not lose that tick; exact halves go to the even tick.
            ticks = (long)Math.Round(seconds * TicksPerSecond);
        }

        /// <summary>The time of a frame at a frame rate.</summary>
        public TimeLong(int frame, double frameRate) : this(frame / frameRate)
        {
        }

        public double GetSeconds()
        {
            return ticks / (double)TicksPerSecond;
        }

        public int GetFrame(double frameRate = DefaultFrameRate)
        {
            // Rounds to the nearest frame: 0.016 s at 60 fps is 0.96 frames, giving frame 1.
            return (int)Math.Round(GetSeconds() * frameRate);
        }

        public static TimeLong Min(TimeLong a, TimeLong b) => a.ticks <= b.ticks ? a : b;
        public static TimeLong Max(TimeLong a, TimeLong b) => a.ticks >= b.ticks ? a : b;

        public static TimeLong operator +(TimeLong a, TimeLong b) => new TimeLong(a.ticks + b.ticks);
        public static TimeLong operator -(TimeLong a, TimeLong b) => new TimeLong(a.ticks - b.ticks);
        public static TimeLong operator +(TimeLong a, float seconds) => a + new TimeLong(seconds);
        public static TimeLong operator -(TimeLong a, float seconds) => a - new TimeLong(seconds);
        /// <summary>
        /// Scales the ticks and rounds back to a whole tick: 15 ticks times 0.5 is 7.5, which
        /// rounds to the even 8.
        /// </summary>
        public static TimeLong operator *(TimeLong a, double factor) => new TimeLong((long)Math.Round(a.ticks * factor));
        public static bool operator <(TimeLong a, TimeLong b) => a.ticks < b.ticks;
        public static bool operator >(TimeLong a, TimeLong b) => a.ticks > b.ticks;
        public static bool operator <=(TimeLong a, TimeLong b) => a.ticks <= b.ticks;
        public static bool operator >=(TimeLong a, TimeLong b) => a.ticks >= b.ticks;
        public static bool operator ==(TimeLong a, TimeLong b) => a.ticks == b.ticks;
        public static bool operator !=(TimeLong a, TimeLong b) => a.ticks != b.ticks;

        public bool Equals(TimeLong other) => ticks == other.ticks;
        public override bool Equals(object obj) => obj is TimeLong other && Equals(other);
        public override int GetHashCode() => ticks.GetHashCode();
        public int CompareTo(TimeLong other) => ticks.CompareTo(other.ticks);
        public override string ToString() => TimeSpan.FromTicks(ticks).ToString(@"hh\:mm\:ss\.ff");
    }
}
