/*
 * Models a folder row in the scene outliner that groups child outliner items. Adding or removing a
 * child changes FolderItems and then raises the base value-updated notification, so the row can
 * refresh. The icon comes from the configured folder icon table, looked up by whether the folder
 * holds any item, and the info text reports the item count. Drops onto the folder are handed to
 * the callback supplied at construction.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Entities.Abstractions.Generics;
using EntityTypes.Enums;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIClipFolder : BaseSceneOutlinerItem, ISceneOutlinerFolder
    {
        public override Sprite Icon => StudioIconManager.Config.folderIcons[HasClipsInFolder];

        public EventList<ISceneOutlinerItem> FolderItems { get; }
        public bool ShouldBeInRenameStateOnCreation { get; }
        public System.Func<DragAndDropOperationEventArgs, UIClipFolder, Task> DragAndDropReceivedCallback { get; }
        /// <summary>
        /// Counts every child item, not only clips, so a folder holding any item gets the "has
        /// contents" icon.
        /// </summary>
        public bool HasClipsInFolder => FolderItems.Count > 0;

        public UIClipFolder(string name, System.Guid guid,
            System.Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback, bool shouldBeInRenameStateOnCreation) : base(name, guid, SceneElementType.Folder)
        {
            DragAndDropReceivedCallback = dragAndDropReceivedCallback;
            ShouldBeInRenameStateOnCreation = shouldBeInRenameStateOnCreation;
            FolderItems = new EventList<ISceneOutlinerItem>();
        }

        public void AddChildItem(ISceneOutlinerItem clip)
        {
            FolderItems.Add(clip);
            // Raised after the list changes, so listeners that re-read Icon or GetInfoText see the
            // new count.
            RaiseOnValueUpdated();
        }

        public void RemoveChildItem(ISceneOutlinerItem clip)
        {
            FolderItems.Remove(clip);
            // Raised unconditionally, so removing an item that was not in the folder still
            // notifies listeners.
            RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            return
                $"Clips in folder: <b>{FolderItems.Count}</b>";
        }
    }
}
