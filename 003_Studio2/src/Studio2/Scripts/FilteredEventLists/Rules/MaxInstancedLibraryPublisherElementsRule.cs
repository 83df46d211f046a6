/*
 * Keeps the base rule's pass-through filter and count limit, and changes only the order.
 */
using System.Collections.Generic;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Helpers;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Motion-library publishers, alphanumerically, at most as many as fit.
    /// </summary>
    public class MaxInstancedLibraryPublisherElementsRule : MaxInstancedElementsRuleGeneric<IMotionLibrarySearchParameter>
    {
        /// <summary>
        /// Orders by the helper's descending alphanumeric comparison. The limit is applied after
        /// this, so the items kept are the first ones in that order.
        /// </summary>
        public override IEnumerable<IMotionLibrarySearchParameter> SortList(IEnumerable<IMotionLibrarySearchParameter> listToSort)
        {
            return listToSort.AlphanumericSortDescending();
        }
    }
}
