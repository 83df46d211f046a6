using System;

namespace Studio2.Scripts.Models
{
    /// <summary>
    /// A list entry view the user can select.
    /// </summary>
    public interface IEntrySelectable
    {
        object value { get; }
        bool isSelected { get; }
        string displayName { get; }
        event EventHandler<object> onSelectEntryObject;
        void SetSelected(bool select);
    }

    /// <summary>
    /// A selectable list entry view that also reports the typed item it shows.
    /// </summary>
    public interface IEntrySelectable<T> : IEntrySelectable
    {
        event EventHandler<T> onSelectEntryValue;
    }
}
