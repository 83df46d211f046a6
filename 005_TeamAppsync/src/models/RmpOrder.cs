/*
 * An order placed by a user for a team; its item lines start as an empty list, not null.
 */
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpOrder
    {
        public string order_id { get; set; }
        public TeamId team_id { get; set; }
        public UserId user_id { get; set; }
        public string status { get; set; }
        public List<RmpOrderItem> item_lines { get; set; } = new();
    }
}
