using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>The user's other teams, by name: the list to switch team from.</summary>
    public class HideSelectedTeamRule : FilteredEventListRule<RmpTeam>
    {
        public override IEnumerable<RmpTeam> FilterList(IEnumerable<RmpTeam> listToFilter)
        {
            return listToFilter.Where(team => team.team_id != StudioRuntimeUnity.selectedTeamId);
        }

        public override IEnumerable<RmpTeam> SortList(IEnumerable<RmpTeam> listToSort)
        {
            return listToSort.OrderBy(team => team.name);
        }

        public override IEnumerable<RmpTeam> LimitList(IEnumerable<RmpTeam> listToLimit)
        {
            return listToLimit;
        }
    }
}
