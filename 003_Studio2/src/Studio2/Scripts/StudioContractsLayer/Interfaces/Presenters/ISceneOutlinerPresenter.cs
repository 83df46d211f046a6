/*
 * Declares the presenter side of the scene outliner. The view forwards user actions to it:
 * selection, renaming, double clicks, context menus, folder creation, entering and leaving a clip
 * view, and add-actor and character-import requests. The presenter in turn exposes the view it
 * drives.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    /// <summary>
    /// What the scene outliner view asks of its presenter.
    /// </summary>
    public interface ISceneOutlinerPresenter
    {
        ISceneOutlinerView View { get; }
        void TeardownPresenter();
        void ExportPanelVisibilityStateChanged(bool isExportPanelOpen);
        void RenameEntryRequest(RenameEntryArgs renameEntryArgs);
        void SelectSceneOutlinerItem(ISceneOutlinerItem item);
        void OpenClipView(UIClip clip);
        void ExitClipView();
        /// <summary>
        /// Returns a Task, so a caller that awaits it sees the folder creation finish or fail.
        /// </summary>
        Task CreateFolder(string folderName);
        void RequestContextMenu(ISceneOutlinerItem sceneLeftPanelItem);
        void DoubleClickEntry(ISceneOutlinerItem outlinerItem);
        void RequestAddActor(FloatingPanelHookOnRequest hook);
        void OpenImportCharacterPanel();
    }
}
