/*
 * Pairs a team's id with the number of assets it holds.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTeamAssetCount
    {
        public TeamId team_id { get; set; }
        public int asset_count { get; set; }
    }
}
