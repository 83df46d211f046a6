using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// What's-new entries, newest first, at most as many as fit. The list holds them oldest first.
    /// </summary>
    public class WhatsNewEntriesRule : MaxInstancedElementsRuleGeneric<object>
    {
        public override IEnumerable<object> SortList(IEnumerable<object> listToSort)
        {
            return listToSort.Reverse();
        }
    }
}
