/*
 * A selectable list entry view that tracks its own selection flag. RequestSelect asks an owning
 * list to select it by raising onSelectEntryValue with the typed value and onSelectEntryObject
 * with the same value as object.
 */
using System;
using Entities.Abstractions.Helper;
using Serilog;

namespace Studio2.Scripts.Models
{
    public abstract class SelectedListDataViewEntryWithProperty<T> : DataViewEntryWithProperty<T>, IEntrySelectable<T> where T:class
    {
        public event EventHandler<T> onSelectEntryValue;
        public event EventHandler<object> onSelectEntryObject;
        
        public bool isSelected { get; protected set; }
        public virtual void SetSelected(bool select)
        {
            isSelected = select;
            // Raises the base value-changed notification so observers of the entry see the new
            // selection state.
            RaiseOnValueChanged();
        }

        protected override string ViewName => "List item";

        object IEntrySelectable.value => value;
        
        public virtual void RequestSelect()
        {
            onSelectEntryValue?.Invoke(this, value);
            onSelectEntryObject?.Invoke(this, value);
        }

        protected void RequestSelect(object sender, T selectedValue)
        {
            onSelectEntryValue?.Invoke(sender, selectedValue);
            // The object event carries this entry's own value, not selectedValue, while the typed
            // event carries selectedValue.
            onSelectEntryObject?.Invoke(sender, value);
        }

        public abstract string displayName { get; }
    }
}
