using Studio2.Scripts.FilteredEventLists;

namespace Studio2.Scripts.Models
{
    /// <summary>
    /// A select list that shows its data source through a filter rule of type <typeparamref name="TRule"/>.
    /// </summary>
    public class SelectListFilteredGenericInstancer<TEntry, TRule> : SelectListEntryGenericInstancer<TEntry>
        where TEntry : class, IEntrySelectable
        where TRule : FilteredEventListRuleObject, new()
    {
        protected override void Awake()
        {
            SetFilterRule(new TRule());
            base.Awake();
        }
    }
}
