/*
 * A sealed entry whose value is any IEntrySelectable, shown under the fixed name Generic Item.
 */
using Jalvorix.Smartsuit;

namespace Studio2.Scripts.Models
{
    public sealed class SelectedListDataViewGenericEntry : SelectedListDataViewEntryWithProperty<IEntrySelectable>
    {
        public override string displayName => "Generic Item";
    }
}
