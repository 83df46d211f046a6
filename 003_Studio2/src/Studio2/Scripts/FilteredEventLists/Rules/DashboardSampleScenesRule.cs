/*
 * Keeps the inherited filtering and limiting for sample scenes, and orders them by last_modified
 * with the newest first.
 */
using GarmeDor.models;
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardSampleScenesRule : MaxInstancedElementsRuleGeneric<RmpScene>
    {
        public override IEnumerable<RmpScene> SortList(IEnumerable<RmpScene> listToSort)
        {
            return listToSort.OrderByDescending(x => x.last_modified);
        }
    }
}
