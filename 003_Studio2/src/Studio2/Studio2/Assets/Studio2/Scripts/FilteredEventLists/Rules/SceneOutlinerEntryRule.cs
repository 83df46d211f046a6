/*
 * Selects and orders the scene outliner items shown in one folder section. FilterList keeps
 * interactable items that either have no folder support or whose current folder is the folder
 * given to SetParentFolder. LimitList passes the list through unchanged. SortList orders by name
 * in the direction held in Sorting, which SetSortingOption can replace.
 */
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Views.DashboardView.UI;
using Assets.Studio2.Scripts.Views.SceneView;
using System;
using Studio2.Scripts.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Studio2.Scripts.FilteredEventLists.Rules
{
    public class SceneOutlinerEntryRule: FilteredEventListRule<ISceneOutlinerItem>, IHasSorting
    {
        public SortingOption Sorting { get; private set; } = new SortingOption(SortingTypes.ByName, true);

        /// <summary>
        /// Stays null until SetParentFolder is called, and with null only folder-aware items whose
        /// CurrentFolder is also null pass the filter.
        /// </summary>
        private ISceneOutlinerFolder _parentFolder;

        public void SetParentFolder(ISceneOutlinerFolder folder)
        {
            _parentFolder = folder;
        }

        public void SetSortingOption(SortingOption sortingOption)
        {
            Sorting = sortingOption;
        }

        public override IEnumerable<ISceneOutlinerItem> FilterList(IEnumerable<ISceneOutlinerItem> listToFilter)
        {
            return listToFilter.Where(x => {
                if (!x.IsInteractable) return false;

                // An interactable item that does not implement ISupportsFolder always passes,
                // whatever the parent folder is.
                return !(x is ISupportsFolder folder) || folder.CurrentFolder == _parentFolder;
            });
        }

        public override IEnumerable<ISceneOutlinerItem> LimitList(IEnumerable<ISceneOutlinerItem> listToLimit)
        {
            return listToLimit;
        }

        public override IEnumerable<ISceneOutlinerItem> SortList(IEnumerable<ISceneOutlinerItem> listToSort)
        {
            IEnumerable<ISceneOutlinerItem> returnList;
            if (Sorting.sortingType == SortingTypes.ByName)
            {
                // OfType brings the sorted sequence back to ISceneOutlinerItem and drops any
                // element that is not one.
                returnList = Sorting.isDescending ? listToSort.AlphanumericSortDescending().OfType<ISceneOutlinerItem>() : listToSort.AlphanumericSortAscending().OfType<ISceneOutlinerItem>();
            }
            else
            {
                // Any sort type other than ByName throws here instead of returning the list
                // unsorted.
                throw new NotImplementedException($"Sorting with type {Sorting.sortingType} is not supported in the scene outliner sections");
            }
            return returnList;
        }

    }
}
