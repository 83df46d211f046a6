/*
 * Keeps the inherited filtering and limiting, and orders motion library search parameters by their
 * display name using the digit-padded key.
 */
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using System.Collections.Generic;
using Studio2.Scripts.Helpers;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class MaxInstancedLibrarySearchParameterElements : MaxInstancedElementsRuleGeneric<IMotionLibrarySearchParameter>
    {
        public override IEnumerable<IMotionLibrarySearchParameter> SortList(IEnumerable<IMotionLibrarySearchParameter> listToSort)
        {
            return listToSort.AlphanumericSortDescending();
        }
    }
}
