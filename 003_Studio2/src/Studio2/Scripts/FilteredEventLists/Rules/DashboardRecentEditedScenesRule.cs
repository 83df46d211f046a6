/*
 * Reuses the project-scenes filtering and limits, but always orders scenes newest last_modified
 * first, ignoring the Sorting option.
 */
using GarmeDor.models;
using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardRecentEditedScenesRule : DashboardTeamProjectScenesRule
    {
        public override IEnumerable<RmpScene> SortList(IEnumerable<RmpScene> listToSort)
        {
            return listToSort.OrderByDescending(x => x.last_modified);
        }
    }
}
