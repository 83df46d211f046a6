/*
 * Bridges a typed list rule to the untyped base contract. Each object-based override casts the
 * incoming items to T, runs the matching typed method, and casts the result back to object.
 */
using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.FilteredEventLists
{
    [System.Serializable]
    public abstract class FilteredEventListRule<T> : FilteredEventListRuleObject
    {
        public abstract IEnumerable<T> FilterList(IEnumerable<T> listToFilter);
        public abstract IEnumerable<T> SortList(IEnumerable<T> listToSort);
        public abstract IEnumerable<T> LimitList(IEnumerable<T> listToLimit);

        public override IEnumerable<object> FilterList(IEnumerable<object> listToFilter)
        {
            // Cast<T> is deferred, so an item that is not a T throws InvalidCastException only
            // when the result is enumerated, not when this method returns.
            return FilterList(listToFilter.Cast<T>()).Cast<object>();
        }

        public override IEnumerable<object> SortList(IEnumerable<object> listToSort)
        {
            return SortList(listToSort.Cast<T>()).Cast<object>();
        }

        public override IEnumerable<object> LimitList(IEnumerable<object> listToLimit)
        {
            return LimitList(listToLimit.Cast<T>()).Cast<object>();
        }
    }
}
