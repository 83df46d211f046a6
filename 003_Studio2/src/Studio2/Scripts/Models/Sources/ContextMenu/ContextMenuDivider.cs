/*
 * A divider is a menu entry that cannot be clicked. Its Name is its title and its submenu list is
 * empty, so the menu can hold it alongside other IContextMenuItem entries.
 */
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    /// <summary>
    /// A line between context-menu entries, with an optional title.
    /// </summary>
    public class ContextMenuDivider : IContextMenuItem
    {
        public string Name { get; }
        public bool CanBeClicked => false;
        public EventList<IContextMenuItem> SubItems { get; } = new EventList<IContextMenuItem>();

        public ContextMenuDivider(string title = "")
        {
            Name = title;
        }

        /// <summary>
        /// Does nothing and returns false, which matches CanBeClicked being false.
        /// </summary>
        public bool Click()
        {
            return false;
        }
    }
}
