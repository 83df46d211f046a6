using System.Collections.Generic;

namespace GarmeDor.models
{
    /// <summary>A motion-library asset as the library API returns it (also the lines of a cart).</summary>
    public class RmpMotionAsset
    {
        public string id { get; set; }
        public string title { get; set; }
        public List<string> categories { get; set; }
        public List<string> sub_categories { get; set; }
        public List<string> basic_motions { get; set; }
        public RmpOrganization organization { get; set; }
        public RmpPriceCategory price_category { get; set; }
        public string actor_gender { get; set; }
        public bool is_looping { get; set; }
        public int fps { get; set; }
        public int start_frame { get; set; }
        public int end_frame { get; set; }
    }
}
