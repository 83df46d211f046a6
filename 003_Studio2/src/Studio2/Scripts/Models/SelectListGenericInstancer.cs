using System;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    /// <summary>
    /// A select list of items of any kind, shown by generic selectable rows: each row is handed a selectable item whose
    /// <see cref="IEntrySelectable.value"/> is the listed item, and a selection reports that item's holder, so a
    /// listener reads the chosen item as <c>e.value</c>.
    /// </summary>
    public class SelectListGenericInstancer : SelectListEntryGenericInstancer<IEntrySelectable>
    {
        private readonly EventList<IEntrySelectable> _rowItems = new EventList<IEntrySelectable>();

        /// <summary>Raised with the holder of the selected row's item, or null when the selected row goes.</summary>
        public new event EventHandler<IEntrySelectable> onEntrySelected;

        protected override void Awake()
        {
            base.Awake();
            base.onEntrySelected += (sender, row) => onEntrySelected?.Invoke(this, (IEntrySelectable)row?.value);
        }

        /// <summary>Lists <paramref name="items"/> and follows their additions and removals.</summary>
        public new void SetDataSource(IReadOnlyEventList items)
        {
            foreach (var item in items)
            {
                _rowItems.Add(new RowItem(item));
            }
            items.onObjectAddedAt += (sender, e) => _rowItems.Insert(e.index, new RowItem(e.value));
            items.onObjectRemovedAt += (sender, e) => _rowItems.RemoveAt(e.index);
            base.SetDataSource(_rowItems);
        }

        /// <summary>A listed item as a row holds it.</summary>
        private sealed class RowItem : IEntrySelectable
        {
            public RowItem(object item)
            {
                value = item;
            }

            public object value { get; }
            public bool isSelected { get; private set; }
            public string displayName => (value.GetType().GetProperty("name")?.GetValue(value) ?? value).ToString();

            public event EventHandler<object> onSelectEntryObject
            {
                add { }
                remove { }
            }

            public void SetSelected(bool select) => isSelected = select;
        }
    }
}
