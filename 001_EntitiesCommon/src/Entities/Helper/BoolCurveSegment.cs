using EntityTypes;

namespace Entities.Helper
{
    /// <summary>A span where a bool curve is on (a foot lock): from the key that turns it on to the key that turns it off.</summary>
    public class BoolCurveSegment
    {
        public readonly struct Key
        {
            public Key(TimeLong time)
            {
                this.time = time;
            }

            public TimeLong time { get; }
        }

        public BoolCurveSegment(TimeLong start, TimeLong end)
        {
            startKey = new Key(start);
            endKey = new Key(end);
        }

        public Key startKey { get; }
        public Key endKey { get; }
    }
}
