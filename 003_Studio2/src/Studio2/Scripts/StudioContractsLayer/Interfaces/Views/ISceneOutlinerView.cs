/*
 * The presenter and the scene handlers push state into the outliner through this contract. They
 * add, remove and select items, set secondary selections, permissions and the active clip, toggle
 * the panel, and report clip length limits and folder moves.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
    /// <summary>
    /// The scene outliner as its presenter and the scene handlers see it.
    /// </summary>
    public interface ISceneOutlinerView
    {
        void AddOutlinerItem(ISceneOutlinerItem item);
        void RemoveOutlinerItem(ISceneOutlinerItem item);
        void SelectItem(ISceneOutlinerItem item);
        void DeselectItem(ISceneOutlinerItem item);
        /// <summary>
        /// A secondary selection carries a Relationship with the item. SecondaryDeselectAll clears
        /// all secondary selections at once, whereas primary selection is undone item by item
        /// through DeselectItem.
        /// </summary>
        void SecondarySelectSceneOutlinerItem(ISceneOutlinerItem item, Relationship relationship);
        void SecondaryDeselectAll();
        void SetUserCanCreate(bool userCanCreate);
        void SetIsExportPanelOpen(bool isExportPanelOpen);
        void SetActiveClip(UIClip activeClip);
        void SetShowPanel(bool showPanel);
        void UpdateOutlinerSections();
        void UnloadAndReset();
        /// <summary>
        /// The callback receives the drop together with the target clip folder and returns a Task,
        /// so the handling it does may be asynchronous.
        /// </summary>
        void SetClipSectionDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback);
        void UpdateClipLengthLimitInfo(UpdateClipLengthLimitEventArgs args);
        void ItemFolderChanged(ItemFolderChangedEventArgs args);
    }
}
