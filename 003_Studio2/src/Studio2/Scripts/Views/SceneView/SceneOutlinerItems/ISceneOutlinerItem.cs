/*
 * Declares what the Scene Outliner needs to show, rename, select and relate an entry.
 * BaseSceneOutlinerItem supplies the shared implementation and raises the three events when state
 * changes.
 */
using System;
using System.Collections.Generic;
using EntityTypes.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// An interface for the left panel items. Defines the minimum that an item needs be displayed and selected in the Scene Outliner.
    /// </summary>
    public interface ISceneOutlinerItem
    {
        event EventHandler onValueUpdated;
        event EventHandler onContextMenuUpdated;
        event EventHandler onStartRenameRequested;

        string Name { get; }
        Guid Guid { get; }
        SceneElementType ItemType { get; }
        Sprite Icon { get; }
        List<IContextMenuItem> ContextMenuItems { get; }
        bool IsInteractable { get; }

        void RaiseOnStartRenameRequested();
        void RaiseOnContextMenuUpdated();
        void SetName(string name);
        string GetRenameInitialValue();

        string GetInfoText();

        HashSet<ISceneOutlinerItem> GetSecondarySelections();
        void RaiseOnValueUpdated();
        void SetIsInteractable(bool isInteractable);

        /// <summary>
        /// This is a default interface method, so it can only be called through an
        /// ISceneOutlinerItem reference. The list is cleared and refilled in place, so anything
        /// holding ContextMenuItems keeps the same instance; listeners are then told to rebuild the
        /// menu.
        /// </summary>
        public void SetContextMenuItems(List<IContextMenuItem> items)
        {
            ContextMenuItems.Clear();
            ContextMenuItems.AddRange(items);
            RaiseOnContextMenuUpdated();
        }
    }
}
