/*
 * Connects the Scene Outliner view to the shared ScenePresenter and to UI state. The constructor
 * resolves injected fields, hands the view to each scene handler, and subscribes to scene, login,
 * preference and UI-context events. TeardownPresenter removes those subscriptions and resets the
 * view; without it, the event sources keep calling this presenter. Incoming events become view
 * calls, and user actions from the view are forwarded to ScenePresenter.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Jalvorix.Smartsuit;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Login;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerPresenter : ISceneOutlinerPresenter
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        public ISceneOutlinerView View { get; private set; }

        public SceneOutlinerPresenter(ISceneOutlinerView view)
        {
            // Must run first, because it fills _loginAPI, which the login subscription below
            // dereferences.
            DependencySolver.Solve(this);

            View = view;
            ScenePresenter.instance.ActorHandler.SetView(View);
            ScenePresenter.instance.ClipHandler.SetView(View);
            ScenePresenter.instance.ClipFolderHandler.SetView(View);
            ScenePresenter.instance.LiveInputHandler.SetView(View);
            ScenePresenter.instance.GenericEntityHandler.SetView(View);
            ScenePresenter.instance.CoilProHandler.SetView(View);
            ScenePresenter.instance.CharacterHandler.SetView(View);

            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onUpdateClipLengthLimit += ScenePresenter_onUpdateClipLengthLimit;
            ScenePresenter.instance.onRelationshipsNeedUpdate += ScenePresenter_OnRelationshipsNeedUpdate;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onItemFolderChanged += ScenePresenter_onItemFolderChanged;
            // Drops onto the clip section go straight to ClipFolderHandler.DragAndDropReceived
            // rather than through this presenter.
            View.SetClipSectionDragAndDropReceiverCallback(ScenePresenter.instance.ClipFolderHandler.DragAndDropReceived);
            _loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;

            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged += SceneViewSelectedRightPanelTab_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
        }

        /// <summary>
        /// Removes every event subscription added in the constructor, matching each += with a -= on
        /// the same method, and resets the view. Repeating the unsubscriptions does no harm, since
        /// removing a handler that is not attached does nothing.
        /// </summary>
        public void TeardownPresenter()
        {
            _loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;

            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onUpdateClipLengthLimit -= ScenePresenter_onUpdateClipLengthLimit;
            ScenePresenter.instance.onRelationshipsNeedUpdate -= ScenePresenter_OnRelationshipsNeedUpdate;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onItemFolderChanged -= ScenePresenter_onItemFolderChanged;
            View.UnloadAndReset();

            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged -= SceneViewSelectedRightPanelTab_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
        }
        
        /// <summary>
        /// A null scene means an unload, so the view is cleared; any non-null scene triggers the
        /// full load refresh.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene scene)
        {
            if (scene != null)
                SceneLoaded();
            else
                SceneUnloaded();
        }

        #region SceneLoaded

        /// <summary>
        /// Prepares the view for a freshly loaded scene. It reads create permission from the
        /// current user, clears the active clip, recomputes the export panel state from current
        /// preferences, and finally rebuilds the outliner sections.
        /// </summary>
        private void SceneLoaded()
        {
            View.SetUserCanCreate(_loginAPI.user.canCreate);
            View.SetActiveClip(null);
            SetIsExportPanelOpen();
            View.UpdateOutlinerSections();
        }

        private void SceneUnloaded()
        {
            View.UnloadAndReset();
        }

        private void ScenePresenter_onUpdateClipLengthLimit(object sender, UpdateClipLengthLimitEventArgs e)
        {
            View.UpdateClipLengthLimitInfo(e);
        }

        #endregion SceneLoaded
        #region User

        /// <summary>
        /// Re-reads canCreate after a login, so a user who signs in while a scene is open gets the
        /// matching permission without a reload.
        /// </summary>
        private void LoginAPI_onUserLoginSuccess(object sender, EventArgs e)
        {
            View.SetUserCanCreate(_loginAPI.user.canCreate);
        }

        #endregion User
        #region StudioUIManagerEvents
        
        /// <summary>
        /// The four show-panel triggers ignore the new value and recompute from all the flags
        /// together, because any one of them being true must hide the panel.
        /// </summary>
        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsRecording_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        /// <summary>
        /// Export panel visibility depends on both the selected right-panel tab and clip isolation
        /// mode, so a change to either one recomputes it.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            SetIsExportPanelOpen();
        }

        private void SceneViewSelectedRightPanelTab_onValueChanged(object sender, SceneViewRightPanelTabsEnum e)
        {
            SetIsExportPanelOpen();
        }

        #endregion StudioUIManagerEvents
        #region SceneState
        
        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // The previous item is deselected only when there was one; the new item is passed to
            // SelectItem unchanged, even when it is null.
            if (e.PrevSelectedItem != null)
                View.DeselectItem(e.PrevSelectedItem);
            View.SelectItem(e.NewSelectedItem);
        }

        private void ScenePresenter_onItemFolderChanged(object sender, ItemFolderChangedEventArgs e)
        {
            View.ItemFolderChanged(e);
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            View.SetActiveClip(args.ActiveUIClip);
        }

        private void ScenePresenter_OnRelationshipsNeedUpdate(object sender, EventArgs e)
        {
            RefreshSecondarySelection();
        }

        /// <summary>
        /// Rebuilds highlighting from scratch. All secondary marks are cleared first so the old
        /// selection's relations do not linger. The selected item is then marked as Parent and each
        /// item from its GetSecondarySelections as Related; for a UIActor these can be its retarget
        /// target, paired suit, live gloves or face, and a glove's coil. With nothing selected, the
        /// view is simply left cleared.
        /// </summary>
        private void RefreshSecondarySelection()
        {
            View.SecondaryDeselectAll();
            
            ISceneOutlinerItem selected = ScenePresenter.instance.SelectedSceneItem;
            if (selected == null)
                return;

            View.SecondarySelectSceneOutlinerItem(selected, Relationship.Parent);

            foreach (ISceneOutlinerItem item in selected.GetSecondarySelections())
                View.SecondarySelectSceneOutlinerItem(item, Relationship.Related);
        }

        #endregion SceneState
        #region PanelLogic

        private void SetIsExportPanelOpen()
        {
            // The panel is open only on the Export tab outside clip isolation. For example, if the
            // Export tab is selected while a clip is isolated, the panel stays closed.
            bool isOptionsTabExport = StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.Value == SceneViewRightPanelTabsEnum.Export;
            bool isClipIsolationMode = StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;
            View.SetIsExportPanelOpen(isOptionsTabExport && !isClipIsolationMode);
        }

        private void SetShowPanel()
        {
            // The panel is shown only when not recording, calibrating, editing an actor profile or
            // presenting; any one of these being true hides it.
            bool shouldShow =
                !StudioUIManager.uiContextManager.IsRecording.Value
                && !StudioUIManager.uiContextManager.isCalibrationInProgress.Value
                && !StudioUIManager.uiContextManager.isActorProfileEditActive.Value
                && !StudioUIManager.uiContextManager.isInPresentationMode.Value;

            View.SetShowPanel(shouldShow);
        }

        #endregion PanelLogic
        #region SceneOutlinerPresenterInterfaces

        public void ExportPanelVisibilityStateChanged(bool isExportPanelOpen)
        {
            // Applies the requested state directly, skipping the tab and isolation checks in
            // SetIsExportPanelOpen. The next event that calls that method recomputes the state.
            View.SetIsExportPanelOpen(isExportPanelOpen);
        }

        public void RenameEntryRequest(RenameEntryArgs renameEntryArgs)
        {
            ScenePresenter.instance.RenameEntryRequest(renameEntryArgs);
        }

        public void SelectSceneOutlinerItem(ISceneOutlinerItem item)
        {
            ScenePresenter.instance.SelectSceneItem(item);
        }

        public void OpenClipView(UIClip clip)
        {
            ScenePresenter.instance.SetActiveClip(clip);
        }

        public void ExitClipView()
        {
            ScenePresenter.instance.DeselectActiveClip();
        }

        /// <summary>
        /// Awaits the folder request, so callers of CreateFolder see when it completes and receive
        /// any exception it throws.
        /// </summary>
        public async Task CreateFolder(string folderName)
        {
            await ScenePresenter.instance.RequestCreateFolder(folderName);
        }

        public void RequestContextMenu(ISceneOutlinerItem sceneLeftPanelItem)
        {
            ScenePresenter.instance.RequestContextMenu(sceneLeftPanelItem);
        }

        /// <summary>
        /// Double-clicking an actor makes the camera follow it during clip isolation and otherwise
        /// opens the actor edit panel. A Character always gets camera follow. A Clip opens Clip
        /// View unless it is already active. Other item types do nothing.
        /// </summary>
        public void DoubleClickEntry(ISceneOutlinerItem outlinerItem)
        {
            switch(outlinerItem.ItemType)
            {
                case EntityTypes.Enums.SceneElementType.Actor:
                    if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
                    {
                        // Set Follow
                        ScenePresenter.instance.RequestCameraFollow(outlinerItem);
                    }
                    else
                    {
                        // If not in Play Mode (not in Clip Isolation) then open the actor edit panel
                        ScenePresenter.instance.RequestOpenActorEditPanel(outlinerItem);
                    }
                    break;
                case EntityTypes.Enums.SceneElementType.Character:
                    // Always set Follow
                    ScenePresenter.instance.RequestCameraFollow(outlinerItem);
                    break;
                case EntityTypes.Enums.SceneElementType.Clip:
                    // Relies on every Clip-typed outliner item being a UIClip, since UIClip passes
                    // that type to its base constructor.
                    var uiClip = outlinerItem as UIClip;
                    if(!uiClip.IsActiveClip)
                    {
                        OpenClipView(uiClip);
                    }
                    break;
            }
        }

        public void RequestAddActor(FloatingPanelHookOnRequest hook)
        {
            // Without saved actor profile presets, the actor profile panel is asked to add a new
            // actor directly. Otherwise control passes to the hook, and a null hook does nothing.
            if (!StudioRuntimeUnity.actorProfilePresetsManager.HasSavedPresets)
            {
                Jalvorix.Smartsuit.Studio.FloatingPanel
                    .Get<ActorProfileFloatingPanel>(
                        FloatingPanelIdentity.ACTOR_PROFILE_PANEL)
                    .AddNewActor();
            }
            else
            {
                hook?.GrabControl();
            }
        }

        public void OpenImportCharacterPanel()
        {
            Jalvorix.Smartsuit.Studio.FloatingPanel.Open(FloatingPanelIdentity.IMPORT_CHARACTER_PANEL);
        }

        #endregion SceneOutlinerPresenterInterfaces
    }
}
