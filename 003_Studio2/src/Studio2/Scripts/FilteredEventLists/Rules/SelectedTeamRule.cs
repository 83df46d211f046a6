using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>Only the selected team.</summary>
    public class SelectedTeamRule : FilteredEventListRule<RmpTeam>
    {
        public override IEnumerable<RmpTeam> FilterList(IEnumerable<RmpTeam> listToFilter)
        {
            return listToFilter.Where(team => team.team_id == StudioRuntimeUnity.selectedTeamId);
        }

        public override IEnumerable<RmpTeam> SortList(IEnumerable<RmpTeam> listToSort)
        {
            return listToSort;
        }

        public override IEnumerable<RmpTeam> LimitList(IEnumerable<RmpTeam> listToLimit)
        {
            return listToLimit.Take(1);
        }
    }
}
