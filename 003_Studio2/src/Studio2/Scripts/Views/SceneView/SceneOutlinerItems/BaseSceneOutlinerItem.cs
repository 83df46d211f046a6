using System;
using System.Collections.Generic;
using Entities.Extensions;
using EntityTypes.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class BaseSceneOutlinerItem : ISceneOutlinerItem
    {
        public event EventHandler onValueUpdated;
        public event EventHandler onContextMenuUpdated;
        public event EventHandler onStartRenameRequested;

        /// <summary>
        /// This item's name in the scene outliner. Stored here for performance reasons, so as not to re-run the GetDisplayName extension method every frame.
        /// </summary>
        public string Name { get; private set; }
        public Guid Guid { get; }
        public SceneElementType ItemType { get; }
        public virtual Sprite Icon { get; }
        public List<IContextMenuItem> ContextMenuItems { get; } = new();

        /// <summary>
        /// If is non-interactable, should be greyed out and show no context menu or info.
        /// </summary>
        public bool IsInteractable  { get; private set; } = true;

        public BaseSceneOutlinerItem(string name, Guid guid, SceneElementType type)
        {
            Name = name;
            Guid = guid;
            ItemType = type;
            Icon = StudioIconManager.Config.SceneEntryTypes[ItemType];
        }

        public void RaiseOnValueUpdated()
        {
            onValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseOnContextMenuUpdated()
        {
            onContextMenuUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void SetName(string name)
        {
            Name = name;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Returns the value used to populate the rename input with. May be modified with more data as necessary.
        /// </summary>
        public virtual string GetRenameInitialValue()
        {
            return Name;
        }

        public void RaiseOnStartRenameRequested()
        {
            onStartRenameRequested?.Invoke(this, EventArgs.Empty);
        }

        public void SetIsInteractable(bool isInteractable)
        {
            IsInteractable = isInteractable;
            RaiseOnValueUpdated();
        }

        public virtual string GetInfoText()
        {
            var retString = ItemType.GetDescription() ?? "";

            if (this is IHasVisibilityState visibilityState)
                retString += $"\nVisibility: <b>{visibilityState.VisibilityState.GetDescription()}</b>";

            if (this is IRetargetable { IsRetargeted: true } retargetable)
                retString += $"\nRetargeted to <b>{retargetable.RetargetedTo.Name}</b>";

            return retString;
        }

        /// <summary>
        /// Returns the highest priority items in the hierarchy that should be highlighted when this item is selected.
        /// The method will recursively find any children of these items, so no need to add to your list.
        /// So for example: if an item should highlight its motion(s) and their playback ranges,
        /// the item should collect all of the UIClipMotion's instead of the ranges themselves.
        /// If they are "secondary" selections of retargeted Characters... return the UICharacter instance
        /// </summary>
        public virtual HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            var set = new HashSet<ISceneOutlinerItem>();
            
            if (this is IRetargetable { IsRetargeted: true } retargetable)
                set.Add((ISceneOutlinerItem)retargetable.RetargetedTo);
            
            return set;
        }
    }
}
