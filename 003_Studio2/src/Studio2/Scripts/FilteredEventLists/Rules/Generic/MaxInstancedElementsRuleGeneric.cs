using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.FilteredEventLists.Rules.Generic
{
    /// <summary>
    /// A rule that keeps every item in its order and shows at most <see cref="MaxRangeValue"/> of them while
    /// <see cref="ApplyMaxRange"/> is on. Subclasses filter or sort by overriding those steps.
    /// </summary>
    public class MaxInstancedElementsRuleGeneric<T> : FilteredEventListRule<T>, IMaxInstancedElementsRule
    {
        private int _maxRangeValue = int.MaxValue;

        public bool ApplyMaxRange { get; private set; } = true;

        public virtual int MaxRangeValue => _maxRangeValue;

        public void UpdateMaxRangeValue(int maxRange)
        {
            _maxRangeValue = maxRange < 0 ? 0 : maxRange;
        }

        public void SetApplyMaxRange(bool apply)
        {
            ApplyMaxRange = apply;
        }

        public override IEnumerable<T> FilterList(IEnumerable<T> listToFilter)
        {
            return listToFilter;
        }

        public override IEnumerable<T> SortList(IEnumerable<T> listToSort)
        {
            return listToSort;
        }

        public override IEnumerable<T> LimitList(IEnumerable<T> listToLimit)
        {
            return ApplyMaxRange ? listToLimit.Take(MaxRangeValue) : listToLimit;
        }
    }
}
