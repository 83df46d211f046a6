/*
 * A rule exposing an integer cap and a flag for whether it applies, each with its own setter.
 */
namespace Studio2.Scripts.FilteredEventLists
{
    public interface IMaxInstancedElementsRule
    {
        bool ApplyMaxRange { get; }

        int  MaxRangeValue { get; }

        void UpdateMaxRangeValue(int maxRange);

        void SetApplyMaxRange(bool apply);
    }
}
