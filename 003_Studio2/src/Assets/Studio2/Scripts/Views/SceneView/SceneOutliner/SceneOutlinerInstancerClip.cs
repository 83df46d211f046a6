using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    /// <summary>
    /// The clips section: clips and folders, clips shown inside their folder, drops of clips on a folder passed to the callback.
    /// </summary>
    public class SceneOutlinerInstancerClip : SceneOutlinerInstancer, ISceneOutlinerClipsInstancer, ISceneOutlinerParentInstancer
    {
        public bool IsExportPanelOpen { get; private set; }
        public bool HasClipsOrFolders { get; private set; }
        public Func<DragAndDropOperationEventArgs, UIClipFolder, Task> DragAndDropReceivedCallback { get; private set; }

        public void SetDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback)
        {
            DragAndDropReceivedCallback = dragAndDropReceivedCallback;
        }

        /// <summary>A clip row dropped on a folder row (or on the section itself, folder null); other rows are not taken.</summary>
        public Task DropOnFolder(DragAndDropOperationEventArgs args, UIClipFolder folder)
        {
            if (args.operationType != DragAndDropObjectType.CLIP)
                return Task.CompletedTask;
            return DragAndDropReceivedCallback?.Invoke(args, folder) ?? Task.CompletedTask;
        }

        public void SetIsExportPanelOpen(bool isExportPanelOpen)
        {
            IsExportPanelOpen = isExportPanelOpen;
        }

        public void SetHasClipsOrFolders(bool hasClipsOrFolders)
        {
            HasClipsOrFolders = hasClipsOrFolders;
        }

        public void SelectChildItem(ISceneOutlinerItem childItem)
        {
            if (childItem is ISupportsFolder { CurrentFolder: { } folder })
                GetEntry(folder)?.SetSecondarySelected(true, Relationship.Parent);
        }

        public void DeselectChildItem(ISceneOutlinerItem childItem)
        {
            if (childItem is ISupportsFolder { CurrentFolder: { } folder })
                GetEntry(folder)?.SetSecondarySelected(false, Relationship.None);
        }
    }
}
