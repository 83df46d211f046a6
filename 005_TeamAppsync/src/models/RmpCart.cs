/*
 * A user's cart of motion-asset lines with an active flag; the lines start as an empty list.
 */
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpCart
    {
        public string cart_id { get; set; }
        public UserId user_id { get; set; }
        public List<RmpMotionAsset> item_lines { get; set; } = new();
        public bool active { get; set; }
    }
}
