/*
 * Exposes the current SortingOption alongside a setter for replacing it.
 */
using Studio2.Scripts.Views.DashboardView.UI;

namespace Studio2.Scripts.FilteredEventLists
{
    public interface IHasSorting
    {
        SortingOption Sorting { get; }

        void SetSortingOption(SortingOption sortingOption);
    }
}
