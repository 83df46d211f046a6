/*
 * Narrows the team list to the one team whose id matches the currently selected team.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Only the selected team.
    /// </summary>
    public class SelectedTeamRule : MaxInstancedElementsRuleGeneric<RmpTeam>
    {
        public override IEnumerable<RmpTeam> FilterList(IEnumerable<RmpTeam> listToFilter)
        {
            // The selection is read again on every pass. While no team is selected the result is
            // empty, and the static Equals compares ids even when either one is null.
            var selectedTeam = StudioUIManager.config.selectedTeam.Value;
            return listToFilter.Where(x => selectedTeam != null && Equals(x.team_id, selectedTeam.team_id));
        }
    }
}
