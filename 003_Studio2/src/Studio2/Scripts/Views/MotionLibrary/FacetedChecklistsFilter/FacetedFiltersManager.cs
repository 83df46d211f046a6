/*
 * Each category entry the base instancer creates gets its toggle request wired into one event of
 * this manager. The search's active filters flow back the other way, down to every entry. The
 * manager listens from entry creation until entry destruction, so only live entries can raise its
 * event.
 */
using System;
using System.Collections.Generic;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
    /// <summary>
    /// Fills the faceted filters panel with one category entry per search facet, passes on the user's checkbox clicks and
    /// shows which facet values the search has active.
    /// </summary>
    public class FacetedFiltersManager : EntryGenericInstancer<FacetedFilterCategoryViewEntry>
    {
        public event EventHandler<FacetedFilterToggleRequestArgs> onFacetedFilterToggled;

        protected override void OnEntryToBeCreated(FacetedFilterCategoryViewEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // Subscribing here, and unsubscribing in OnEntryToBeDestroyed, keeps exactly one
            // handler per live entry.
            entry.onFilterToggleRequested += Entry_onFilterToggleRequested;
        }

        protected override void OnEntryToBeDestroyed(FacetedFilterCategoryViewEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onFilterToggleRequested -= Entry_onFilterToggleRequested;
        }

        private void Entry_onFilterToggleRequested(object sender, FacetedFilterToggleRequestArgs args)
        {
            // The sender becomes this manager rather than the entry, and the args pass through
            // unchanged.
            onFacetedFilterToggled?.Invoke(this, args);
        }

        public void UpdateActiveFilters(Dictionary<string, List<string>> filters, bool collapseFacet)
        {
            foreach (var entry in entries)
            {
                List<string> enabledParameters = null;
                // Entries are matched by filterName. A null dictionary or an absent key leaves
                // enabledParameters null, and that null is still passed to the entry.
                filters?.TryGetValue(entry.value.filterName, out enabledParameters);
                entry.SetEnabledParameters(enabledParameters, collapseFacet);
            }
        }

        public void CollapseAllFilters()
        {
            foreach (var entry in entries)
            {
                // Closes the elements panel of every entry, whatever filters are active.
                entry.SetElementsPanelOpenState(false);
            }
        }
    }
}
