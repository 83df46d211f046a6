using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    /// <summary>A team's right to a purchased motion-library item.</summary>
    public class RmpItemEntitlement
    {
        public TeamId team_id { get; set; }
        public string item_id { get; set; }
        public string order_id { get; set; }
        public string status { get; set; }
    }
}
