/*
 * Keeps the outliner's folder items in step with the scene's folders. Two dictionaries map each
 * StudioFolder's id to its UIClipFolder and each UIClipFolder's Guid back to the StudioFolder, and
 * creation and removal update both of them and the view together. SetView and SetActiveScene must
 * be called first, because creation, drops, renames and context menus use _view and _activeScene.
 * Name changes made in the scene reach the UI item through the folder's event. Renames and drops
 * made in the UI go to the active scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Studio2.Scripts.Exceptions;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.UI.MessageBox;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipFolderHandler
    {
        /// <summary>
        /// Forward map, used when a scene folder raises its rename event or when a clip needs the
        /// folder item that contains it.
        /// </summary>
        private readonly Dictionary<FolderId, UIClipFolder> _studioFolderIdToUIClipFolderDict = new Dictionary<FolderId, UIClipFolder>();
        /// <summary>
        /// Reverse map, keyed by the UIClipFolder's Guid, which is built from the folder id, so
        /// both maps always hold the same set of folders.
        /// </summary>
        private readonly Dictionary<Guid, StudioFolder> _uiClipFolderGuidToStudioFolderDict = new Dictionary<Guid, StudioFolder>();
        private IStudioScene _activeScene;
        private ISceneOutlinerView _view;
        
        public ClipFolderHandler()
        {
        }

        public void SetView(ISceneOutlinerView view)
        {
            _view = view;
        }

        public void SetActiveScene(IStudioScene scene)
        {
            _activeScene = scene;
        }

        public void ClearClipFolderDictionaries()
        {
            _studioFolderIdToUIClipFolderDict.Clear();
            _uiClipFolderGuidToStudioFolderDict.Clear();
        }

        public UIClipFolder CreateUIClipFolderFromStudioFolder(StudioFolder folder, bool shouldStartFolderInRenameState)
        {
            // The subscription lets later renames done in the scene update the UI item's label.
            // RemoveUIClipFolder unsubscribes it again.
            folder.onFolderNameChanged += Folder_onFolderNameChanged;

            var uiClipFolder = new UIClipFolder(folder.name, new Guid(folder.folderId.Value), DragAndDropReceived, shouldStartFolderInRenameState);

            // Dictionary.Add throws ArgumentException if this folder id or Guid is already
            // registered, so each folder can be created only once until it is removed or the maps
            // are cleared.
            _studioFolderIdToUIClipFolderDict.Add(folder.folderId, uiClipFolder);
            _uiClipFolderGuidToStudioFolderDict.Add(uiClipFolder.Guid, folder);

            _view.AddOutlinerItem(uiClipFolder);
            return uiClipFolder;
        }

        public void RemoveUIClipFolder(UIClipFolder uiFolder)
        {
            // Throws KeyNotFoundException if the item was never registered here.
            var folderToRemove = GetStudioFolderWithGuid(uiFolder.Guid);

            folderToRemove.onFolderNameChanged -= Folder_onFolderNameChanged;

            _studioFolderIdToUIClipFolderDict.Remove(folderToRemove.folderId);
            _uiClipFolderGuidToStudioFolderDict.Remove(uiFolder.Guid);

            _view.RemoveOutlinerItem(uiFolder);
        }

        public UIClipFolder GetUIClipFolderFromStudioFolderId(FolderId folderId)
        {
            // The indexer throws KeyNotFoundException for an unknown id rather than returning
            // null.
            return _studioFolderIdToUIClipFolderDict[folderId];
        }

        public UIClipFolder GetUIClipFolderFromStudioFolder(StudioFolder folder)
        {
            return GetUIClipFolderFromStudioFolderId(folder.folderId);
        }

        public StudioFolder GetStudioFolderWithGuid(Guid guid)
        {
            return _uiClipFolderGuidToStudioFolderDict[guid];
        }

        public void RenameClipFolderInScene(RenameEntryArgs renameArgs)
        {
            // Only asks the scene to rename the folder. The UI label changes later, when the scene
            // folder raises onFolderNameChanged and Folder_onFolderNameChanged handles it.
            var folderToRename = _uiClipFolderGuidToStudioFolderDict[(renameArgs.Entry as UIClipFolder).Guid];

            _activeScene.RenameFolder(renameArgs.NewName, folderToRename);
        }

        private void Folder_onFolderNameChanged(object sender, string e)
        {
            // The sender must be a registered StudioFolder. The new name arrives as the event
            // argument e.
            _studioFolderIdToUIClipFolderDict[(sender as StudioFolder).folderId].SetName(e);
        }

        public List<StudioFolder> GetFoldersInScene()
        {
            // Returns a new list, so callers can keep it while folders are added or removed.
            return _uiClipFolderGuidToStudioFolderDict.Values.ToList();
        }

        public async Task DragAndDropReceived(DragAndDropOperationEventArgs dragAndDropArgs, UIClipFolder folderThatReceived)
        {
            try
            {
                // A null receiving folder means the drop landed outside any folder. Null is passed
                // on to UpdateAssetToFolder, which moves the item out of its folder.
                var folder = folderThatReceived == null ? null : _uiClipFolderGuidToStudioFolderDict[folderThatReceived.Guid];

                ISceneElement draggedItem = dragAndDropArgs.sender.ClipPlayerToSend as ISceneElement;

                // The folder state is read before the move, so tracking records both where the
                // item was and where it went. For example, a clip dropped from a folder onto the
                // root is tracked as (true, false).
                bool isInFolder = _activeScene.IsInFolder(draggedItem, out _);
                await _activeScene.UpdateAssetToFolder(draggedItem, folder);

                StudioRuntimeUnity.mixPanelTrackingManager.TrackClipFolderMoved(isInFolder, folder != null);
            }
            catch (Exception e)
            {
                // Every failure in the lookup, the move or the tracking is wrapped in one error
                // code, with the original exception kept as the inner exception.
                throw new ErrorCodeException(ErrorCode.MOVE_CLIP_TO_FOLDER_FAILED, e);
            }
        }

        public void GetContextMenuItems(ISceneOutlinerItem sceneLeftPanelItem)
        {
            // The item's Guid must belong to a registered folder, or the indexer throws.
            StudioFolder folder = _uiClipFolderGuidToStudioFolderDict[sceneLeftPanelItem.Guid];
            FolderContextMenuBuilder builder = new FolderContextMenuBuilder(sceneLeftPanelItem, folder, _activeScene);
            sceneLeftPanelItem.SetContextMenuItems(builder.GetContextMenuItems());
        }
    }
}
