/*
 * Holds one context-menu entry's display data and the action behind it. Every value is fixed at
 * construction. Click runs the action only when the entry is clickable and has an action, and its
 * return value tells the caller whether the action ran.
 */
using System;
using Entities.Abstractions.Generics;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    /// <summary>
    /// A clickable context-menu entry, optionally with a submenu, an icon (by name or texture) and a check mark.
    /// </summary>
    public class ContextMenuItem : IContextMenuItem
    {
        /// <summary>
        /// May be null; the entry still carries its name and icon, but Click then returns false.
        /// </summary>
        private readonly Action _action;

        public string Name { get; }
        public bool CanBeClicked { get; }
        public EventList<IContextMenuItem> SubItems { get; }
        public string IconName { get; }
        public Texture2D IconTexture { get; }
        public bool CloseMenuOnClick { get; }
        public bool IsCheckable { get; }
        /// <summary>
        /// The item never changes this itself, so a click does not toggle the check mark.
        /// </summary>
        public bool IsChecked { get; }

        public ContextMenuItem(string name, Action action, bool canBeClicked_ = true, EventList<IContextMenuItem> subItems_ = null,
                               string iconName_ = null, bool closeMenuOnClick_ = true, bool isCheckable_ = false, bool isChecked_ = false,
                               Texture2D iconTexture_ = null)
        {
            Name = name;
            _action = action;
            CanBeClicked = canBeClicked_;
            // A null submenu becomes an empty list, so SubItems is never null.
            SubItems = subItems_ ?? new EventList<IContextMenuItem>();
            IconName = iconName_;
            CloseMenuOnClick = closeMenuOnClick_;
            IsCheckable = isCheckable_;
            IsChecked = isChecked_;
            IconTexture = iconTexture_;
        }

        public bool Click()
        {
            // A disabled entry and an entry without an action both return false without side
            // effects. An exception thrown by the action goes on to the caller.
            if (!CanBeClicked || _action == null)
            {
                return false;
            }
            _action();
            return true;
        }
    }
}
