/*
 * Defines the untyped filter, sort and limit contract over object sequences, so rules for
 * different item types can sit in one dictionary.
 */
using System.Collections.Generic;

namespace Studio2.Scripts.FilteredEventLists
{
    [System.Serializable]
    public abstract class FilteredEventListRuleObject
    {
        public abstract IEnumerable<object> FilterList(IEnumerable<object> listToFilter);
        public abstract IEnumerable<object> SortList(IEnumerable<object> listToSort);
        public abstract IEnumerable<object> LimitList(IEnumerable<object> listToLimit);

        protected FilteredEventListRuleObject() { }
    }
}
