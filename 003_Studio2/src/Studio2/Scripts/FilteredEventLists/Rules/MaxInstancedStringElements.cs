using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Non-empty strings (tags, suggestions) in their order, at most as many as fit.
    /// </summary>
    public class MaxInstancedStringElements : MaxInstancedElementsRuleGeneric<string>
    {
        public override IEnumerable<string> FilterList(IEnumerable<string> listToFilter)
        {
            return listToFilter.Where(x => !string.IsNullOrWhiteSpace(x));
        }
    }
}
