using EntityTypes;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>A layer whose action plays over a time range that can be trimmed inside the range of its recorded data.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseTimeActionLayer : BaseLayer
    {
        /// <summary>The range the data was recorded over; trimming only shortens <see cref="BaseLayer.range"/>.</summary>
        [JsonProperty]
        public TimeRangeLong untrimmedRange;

        public void GetRangeStartEnd(ref TimeLong start, ref TimeLong end)
        {
            start = range.start;
            end = range.end;
        }

        public void GetUntrimmedRangeStartEnd(ref TimeLong start, ref TimeLong end)
        {
            start = untrimmedRange.start;
            end = untrimmedRange.end;
        }
    }
}
