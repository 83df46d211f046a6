/*
 * Orders filter options by display name and keeps the base rule's pass-through filter and count
 * limit.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// The options of a motion-library filter, by display name.
    /// </summary>
    public class MotionLibraryFilterOptionsRule : MaxInstancedElementsRuleGeneric<IMotionLibrarySearchParameter>
    {
        public override IEnumerable<IMotionLibrarySearchParameter> SortList(IEnumerable<IMotionLibrarySearchParameter> listToSort)
        {
            // OrderBy is stable, so options that share a display name keep their incoming order.
            return listToSort.OrderBy(x => x.GetFilterParameterDisplayName());
        }
    }
}
