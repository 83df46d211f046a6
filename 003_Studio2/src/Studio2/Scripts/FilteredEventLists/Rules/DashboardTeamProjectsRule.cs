/*
 * Filters and orders the team's project list for the dashboard, on top of the generic max-instance
 * rule. FilterList drops deleted projects, SortList orders the rest by the current Sorting, and
 * the base LimitList then caps the count. Sorting is held here and replaced through
 * SetSortingOption, so the next pass over the list uses the new order.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Helpers;
using Studio2.Scripts.Views.DashboardView.UI;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// The team's projects on the dashboard: deleted ones hidden, in the chosen sorting.
    /// </summary>
    public class DashboardTeamProjectsRule : MaxInstancedElementsRuleGeneric<RmpProject>, IHasSorting
    {
        public SortingOption Sorting { get; private set; } = new SortingOption(SortingTypes.ByLastModifiedDate, true);

        public void SetSortingOption(SortingOption sortingOption)
        {
            Sorting = sortingOption;
        }

        public override IEnumerable<RmpProject> FilterList(IEnumerable<RmpProject> listToFilter)
        {
            return listToFilter.Where(x => !x.is_deleted);
        }

        public override IEnumerable<RmpProject> SortList(IEnumerable<RmpProject> listToSort)
        {
            // A null Sorting falls to the default branch and sorts by last_modified descending, as
            // does any sorting type other than created date or name. For ByName, OfType narrows
            // the helper's result back to RmpProject and drops any element of another type.
            return Sorting?.sortingType switch
            {
                SortingTypes.ByCreatedDate => Sorting.isDescending
                    ? listToSort.OrderByDescending(x => x.created_at)
                    : listToSort.OrderBy(x => x.created_at),
                SortingTypes.ByName => Sorting.isDescending
                    ? listToSort.AlphanumericSortDescending().OfType<RmpProject>()
                    : listToSort.AlphanumericSortAscending().OfType<RmpProject>(),
                _ => Sorting == null || Sorting.isDescending
                    ? listToSort.OrderByDescending(x => x.last_modified)
                    : listToSort.OrderBy(x => x.last_modified)
            };
        }
    }
}
