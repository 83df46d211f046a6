using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Scene history entries, newest first. The list holds them oldest first.
    /// </summary>
    public class SceneHistoryListRule : MaxInstancedElementsRuleGeneric<object>
    {
        public override IEnumerable<object> SortList(IEnumerable<object> listToSort)
        {
            return listToSort.Reverse();
        }
    }
}
