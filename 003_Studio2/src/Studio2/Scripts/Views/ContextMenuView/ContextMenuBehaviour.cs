using System;
using System.Collections.Generic;
using Studio2.Scripts.Models.Sources.ContextMenu;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.ContextMenuView
{
    /// <summary>
    /// A context menu opened by a click of <see cref="OpeningButton"/> on its element. On opening it empties its
    /// entries and raises <see cref="onContextMenuOpen"/> so that its owner adds the entries of the moment.
    /// Clicking an entry carries it out and closes the menu.
    /// </summary>
    public abstract class ContextMenuBehaviour : MonoBehaviour, IPointerClickHandler
    {
        private readonly List<IContextMenuItem> _menuItems = new List<IContextMenuItem>();

        public event EventHandler onContextMenuOpen;
        public event EventHandler onContextMenuClosed;

        public bool IsOpen { get; private set; }

        public IReadOnlyList<IContextMenuItem> MenuItems => _menuItems;

        protected abstract PointerEventData.InputButton OpeningButton { get; }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == OpeningButton)
            {
                OpenContextMenu();
            }
        }

        public void OpenContextMenu()
        {
            _menuItems.Clear();
            IsOpen = true;
            onContextMenuOpen?.Invoke(this, EventArgs.Empty);
        }

        public void CloseContextMenu()
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            onContextMenuClosed?.Invoke(this, EventArgs.Empty);
        }

        public void AddMenuItem(ContextMenuItem item)
        {
            _menuItems.Add(item);
        }

        public void AddDividerLine(string title = "")
        {
            _menuItems.Add(new ContextMenuDivider(title));
        }

        /// <summary>The user clicks an entry of the open menu.</summary>
        public void ClickMenuItem(IContextMenuItem item)
        {
            if (!IsOpen || !_menuItems.Contains(item) || !item.Click())
            {
                return;
            }
            if (!(item is ContextMenuItem menuItem) || menuItem.CloseMenuOnClick)
            {
                CloseContextMenu();
            }
        }

        protected virtual void OnDisable()
        {
            CloseContextMenu();
        }
    }
}
