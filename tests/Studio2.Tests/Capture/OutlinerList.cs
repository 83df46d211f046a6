using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Tests.Capture
{
    /// <summary>The scene outliner's list as the scene handlers fill it (the outliner's widgets are not part of this job).</summary>
    internal sealed class OutlinerList : ISceneOutlinerView
    {
        /// <summary>
        /// Public and mutable so tests can read and assert on it directly; entries stay in the
        /// order they were first added.
        /// </summary>
        public readonly List<ISceneOutlinerItem> Items = new List<ISceneOutlinerItem>();
        public void AddOutlinerItem(ISceneOutlinerItem item) { if (!Items.Contains(item)) Items.Add(item); }
        /// <summary>
        /// Removing an item that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveOutlinerItem(ISceneOutlinerItem item) => Items.Remove(item);
        public void SelectItem(ISceneOutlinerItem item) { }
        public void DeselectItem(ISceneOutlinerItem item) { }
        public void SecondarySelectSceneOutlinerItem(ISceneOutlinerItem item, Relationship relationship) { }
        public void SecondaryDeselectAll() { }
        public void SetUserCanCreate(bool userCanCreate) { }
        public void SetIsExportPanelOpen(bool isExportPanelOpen) { }
        public void SetActiveClip(UIClip activeClip) { }
        public void SetShowPanel(bool showPanel) { }
        public void UpdateOutlinerSections() { }
        public void UnloadAndReset() => Items.Clear();
        public void SetClipSectionDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> callback) { }
        public void UpdateClipLengthLimitInfo(UpdateClipLengthLimitEventArgs args) { }
        public void ItemFolderChanged(ItemFolderChangedEventArgs args) { }
    }
}
