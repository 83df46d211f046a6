using EntityTypes;
using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>A recorded layer placed on the clip's timeline; its data plays in the clip's time without rescaling.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TimeActionInstanceLayer : BaseTimeActionLayer
    {
        /// <summary>Where the layer's data sits on the clip's timeline.</summary>
        public void GetTimeTransformStartEnd(ref TimeLong start, ref TimeLong end)
        {
            start = untrimmedRange.start;
            end = untrimmedRange.end;
        }
    }
}
