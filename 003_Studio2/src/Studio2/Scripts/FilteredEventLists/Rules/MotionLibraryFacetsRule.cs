/*
 * Keeps only facets that have at least one attribute, and leaves order and the count limit to the
 * base rule.
 */
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// The motion-library search facets that have values to choose from.
    /// </summary>
    public class MotionLibraryFacetsRule : MaxInstancedElementsRuleGeneric<FacetedFilter>
    {
        public override IEnumerable<FacetedFilter> FilterList(IEnumerable<FacetedFilter> listToFilter)
        {
            // The null check runs first, so a facet without an attribute list is dropped instead
            // of throwing when Count is read.
            return listToFilter.Where(x => x.filterAttributes != null && x.filterAttributes.Count > 0);
        }
    }
}
