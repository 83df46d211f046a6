/*
 * A team's license: a role, a plan tier and that plan's entitlements, keyed by team id.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTeamLicense
    {
        public TeamId team_id { get; set; }
        public RmpTeamRole role { get; set; }
        public RmpPlanType plan { get; set; }
        public RmpPlanEntitlements entitlements { get; set; }
    }
}
