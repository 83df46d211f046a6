/*
 * Filters a team's scenes and sorts them by a changeable option. FilterList drops deleted scenes,
 * keeps only the stored user's scenes when the player preference showOwnScenesOnly is on, and
 * keeps only the selected project's scenes when one is selected. SortList reads Sorting, which
 * SetSortingOption replaces, to choose the sort key and direction.
 */
using JalvorixSession.models;
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Views.DashboardView.UI;
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.Helpers;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardTeamProjectScenesRule : MaxInstancedElementsRuleGeneric<RmpScene>, INeedStudioUserRule, IHasSorting
    {
        private StudioUser _studioUser;

        /// <summary>
        /// Defaults to last modified date in descending order, so the newest scenes come first
        /// until SetSortingOption is called.
        /// </summary>
        public SortingOption Sorting { get; private set; } = new SortingOption(SortingTypes.ByLastModifiedDate, true);

        public void UpdateUser(StudioUser user)
        {
            _studioUser = user;
        }

        public void SetSortingOption(SortingOption sortingOption)
        {
            Sorting = sortingOption;
        }

        public override IEnumerable<RmpScene> FilterList(IEnumerable<RmpScene> listToFilter)
        {
            // The selected project is read once, when FilterList is called, while
            // showOwnScenesOnly is read again for each item as the deferred Where is enumerated.
            var selectedProject = StudioUIManager.config.selectedProject.Value;
            return listToFilter.Where(x => !x.is_deleted && (!StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value || x.created_by == _studioUser?.userId))
                .Where(x => selectedProject == null || x.project_id == selectedProject.project_id);
        }

        public override IEnumerable<RmpScene> SortList(IEnumerable<RmpScene> listToSort)
        {
            // The ByName case uses the RmpAssetBase name helpers and narrows the result back to
            // RmpScene with OfType. Unrecognized sorting types fall back to last_modified in the
            // requested direction.
            return Sorting?.sortingType switch
            {
                SortingTypes.ByLastModifiedDate => Sorting.isDescending
                    ? listToSort.OrderByDescending(x => x.last_modified)
                    : listToSort.OrderBy(x => x.last_modified),
                SortingTypes.ByCreatedDate => Sorting.isDescending
                    ? listToSort.OrderByDescending(x => x.created_at)
                    : listToSort.OrderBy(x => x.created_at),
                SortingTypes.ByName => Sorting.isDescending
                    ? listToSort.AlphanumericSortDescending().OfType<RmpScene>()
                    : listToSort.AlphanumericSortAscending().OfType<RmpScene>(),
                _ => Sorting.isDescending
                    ? listToSort.OrderByDescending(x => x.last_modified)
                    : listToSort.OrderBy(x => x.last_modified)
            };
        }
    }
}
