using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// The teams the user can switch to: every team but the selected one, by name.
    /// </summary>
    public class HideSelectedTeamRule : MaxInstancedElementsRuleGeneric<RmpTeam>
    {
        public override IEnumerable<RmpTeam> FilterList(IEnumerable<RmpTeam> listToFilter)
        {
            var selectedTeam = StudioUIManager.config.selectedTeam.Value;
            return listToFilter.Where(x => !x.deleted && (selectedTeam == null || !Equals(x.team_id, selectedTeam.team_id)));
        }

        public override IEnumerable<RmpTeam> SortList(IEnumerable<RmpTeam> listToSort)
        {
            return listToSort.OrderBy(x => x.name);
        }
    }
}
