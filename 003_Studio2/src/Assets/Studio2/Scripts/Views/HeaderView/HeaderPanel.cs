/*
 * Keeps a header bar's display state in sync with the rest of the studio and exposes it as
 * read-only properties plus button callbacks. Awake subscribes to dashboard panel selection, main
 * canvas, presentation mode, scene loading, active clip, commercial entitlements and asset
 * changes, dashboard data, scene updates, the user avatar and a keyboard shortcut. OnDestroy
 * removes each of those subscriptions. Most handlers copy the new value into a private field and
 * then call RaiseOnValueChanged. The panel also fills two right-click menus each time they open,
 * and fetches the team asset count asynchronously whenever entitlements or assets change.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using GarmeDor.models;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using Studio2.Scripts.DependencyInjection;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Entities.Animator;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Views.ContextMenuView;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using UnityEngine;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Views.HeaderView
{
    public class HeaderPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Written only by UpdateNumberOfAssets. It is 0 when offline or when the fetch fails, and
        /// keeps its previous value when that method returns early.
        /// </summary>
        private int _numberOfAssetsStored;
        /// <summary>
        /// Copied from the entitlements in SetCommercialManagerValues; ShowStarterPlanUpsell
        /// compares it with the starter plan.
        /// </summary>
        private RmpPlanType _studioTeamPlanType;

        [SerializeField] private RightClickContextMenu homeContextMenu;
        [SerializeField] private RightClickContextMenu activeSceneContextMenu;

        /// <summary>
        /// Assigned only in MainStudioCanvas_onValueChanged. Awake does not read the current
        /// canvas, so the field holds the enum default until the first change event.
        /// </summary>
        private MainStudioCanvas _currentStudioCanvas;
        private IStudioScene _activeScene;
        private RmpScene _loadedScene;
        private RmpProject _loadedProject;
        private UIClip _activeClip;
        /// <summary>
        /// Computed when a scene loads and reset to false when the scene is cleared; it is passed
        /// to the Rename and Delete items of the active-scene menu.
        /// </summary>
        private bool _canModifyDeleteScene;
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;
        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;
        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable;
        /// <summary>
        /// Re-read from uiContextManager on every access rather than cached, so Awake, OnDestroy
        /// and IsDashboardHomeShown each fetch it at the time they run.
        /// </summary>
        private IEventVariable<DashboardPanelsEnum> _selectedDashboardPanel => StudioUIManager.uiContextManager.selectedDashboardPanelView;

        private ILogger _logger;

        
        /// <summary>
        /// base.Awake runs first, then the logger is created before any handler that logs can be
        /// attached. SetCommercialManagerValues is called at once with the current entitlements, so
        /// plan type and asset count are filled without waiting for a change event; being async
        /// void, it returns at its first await.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<HeaderPanel>().WithUnityContext(this);

            _selectedDashboardPanel.onValueChanged += SelectedDashboardPanel_onValueChanged;
            homeContextMenu.onContextMenuOpen += ContextMenu_onContextMenuOpen;
            activeSceneContextMenu.onContextMenuOpen += ActiveSceneContextMenu_onContextMenuOpen;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            _commercialManager.onAssetChanged += CommercialManager_onAssetChanged;
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onSceneUpdated += DashboardAPI_onSceneUpdated;
            
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;

            StudioUIManager.onUserAvatarUpdated += StudioUIManager_onUserAvatarUpdated;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged += MainStudioCanvas_onValueChanged;
            
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            
            // Binds the "go-to-dashboard" shortcut id to SwitchToDashboardHomePanel; the same id
            // and delegate are used to unsubscribe in OnDestroy.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-to-dashboard", SwitchToDashboardHomePanel);
        }

        /// <summary>
        /// Mirrors every subscription made in Awake, including the static StudioUIManager event and
        /// the ScenePresenter singleton, so these sources stop calling into a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            _selectedDashboardPanel.onValueChanged -= SelectedDashboardPanel_onValueChanged;
            homeContextMenu.onContextMenuOpen -= ContextMenu_onContextMenuOpen;
            activeSceneContextMenu.onContextMenuOpen -= ActiveSceneContextMenu_onContextMenuOpen;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
            _commercialManager.onAssetChanged -= CommercialManager_onAssetChanged;
            
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onSceneUpdated -= DashboardAPI_onSceneUpdated;
            
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            
            StudioUIManager.onUserAvatarUpdated -= StudioUIManager_onUserAvatarUpdated;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged -= MainStudioCanvas_onValueChanged;

            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("go-to-dashboard", SwitchToDashboardHomePanel);
        }
        
        
        #region PROPERTY BYTES

        public bool IsDashboardCanvasShown => _currentStudioCanvas == MainStudioCanvas.Dashboard;
        /// <summary>
        /// True only when both conditions hold, e.g. the dashboard canvas showing a panel other
        /// than Home gives false.
        /// </summary>
        public bool IsDashboardHomeShown => _currentStudioCanvas == MainStudioCanvas.Dashboard && _selectedDashboardPanel.Value == DashboardPanelsEnum.Home;
        public bool IsSceneCanvasShown => _currentStudioCanvas == MainStudioCanvas.Scene;
        public bool IsSceneLoaded => _loadedScene != null;
        public bool ShowStarterPlanUpsell => _studioTeamPlanType == RmpPlanType.starter;
        public bool IsInPresentationMode { get; private set; }

        /// <summary>
        /// Builds the breadcrumb prefix shown before SecondaryName, and returns an empty string
        /// when nothing is loaded. Example: project "P" with scene "S" and an active clip gives "P
        /// / S / " followed by the clip name. With no clip the result is "P / " and the scene name
        /// appears as SecondaryName instead, so it is not repeated.
        /// </summary>
        public string MainName
        {
            get
            {
                var mainName = "";
                if (_loadedProject != null)
                {
                    mainName += $"{_loadedProject.name} / ";
                }

                if (_activeClip != null && _loadedScene != null)
                {
                    mainName += $"{_loadedScene.name} / ";
                }
                
                return mainName;
            }
        }
        
        /// <summary>
        /// Prefers the clip name, falls back to the scene name, and is null when neither exists.
        /// </summary>
        public string SecondaryName => _activeClip?.Name ?? _loadedScene?.name;
        public string AssetsStoredString => $"Total team assets: {_numberOfAssetsStored}";
        public Texture2D UserIcon => StudioUIManager.GetLoggedInUserAvatar();
            

        #endregion
        
        
        #region CALLBACKS

        [UsedImplicitly]
        public void UpgradeStudioPlan()
        {
            FloatingPanel.Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL).SetPaywallTypeAndOpen(GenericPaywallTypes.GENERIC, "header_upgrade_button");
        }

        [UsedImplicitly]
        public void SwitchMainStudioCanvas(MainStudioCanvas enumValue)
        {
            // Playback is paused only when moving to the dashboard. The null-conditional skips the
            // pause when no world animator controller has been set.
            if (enumValue == MainStudioCanvas.Dashboard)
            {
                _worldAnimationControllerEventVariable.Value?.Pause();
            }

            StudioUIManager.uiContextManager.SetMainStudioCanvas(enumValue);
        }

        [UsedImplicitly]
        public void GoToDashboardHome()
        {
            SwitchMainStudioCanvas(MainStudioCanvas.Dashboard);
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);
        }

        [UsedImplicitly]
        public void GoToSceneCanvas()
        {
            SwitchMainStudioCanvas(MainStudioCanvas.Scene);
        }
        
        [UsedImplicitly]
        public void CloseActiveScene()
        {
            StudioRuntimeUnity.CloseScene(_sceneManager.activeSceneId);
        }

        [UsedImplicitly]
        public void OpenStudioSettings()
        {
            FloatingPanel.Open(FloatingPanelIdentity.STUDIO_SETTINGS_PANEL);
        }

        #endregion

        #region EVENTS LISTENING
        
        private void SelectedDashboardPanel_onValueChanged(object sender, DashboardPanelsEnum e)
        {
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Adds the motion engine item only while the hidden scene options are visible; otherwise
        /// the home menu gets nothing from this handler. WifiManager is cast to the concrete
        /// WiFiManager type, and that cast throws if it is any other implementation.
        /// </summary>
        private void ContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            if(!HideFeaturesManager.hiddenSceneOptions.isVisible.Value)
                return;
            
            homeContextMenu.AddDividerLine("Motion Engine");
            var motionEngineListener = ((DeviceLibrary.WiFi.WiFiManager)StudioRuntimeUnity.WifiManager).MotionEngineListener;
            // The label reflects the driver state when the menu opens, but the action re-reads
            // IsDeviceDriverRunning at click time, so it stops or starts according to the state at
            // that moment.
            homeContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem((motionEngineListener.IsDeviceDriverRunning)
                    ? "Stop/Restart Device Service" 
                    : "Start Device Service", () =>
                {
                    if (motionEngineListener.IsDeviceDriverRunning)
                    {
                        motionEngineListener.StopDeviceDriver();
                    }
                    else
                    {
                        motionEngineListener.StartDeviceDriver();
                    }
                
                }, true, null, null, true, false,  false));
        }

        /// <summary>
        /// Runs on every open and appends items, so the menu content reflects the canvas,
        /// presentation mode, permissions and debug visibility at that moment. The first item
        /// toggles presentation mode on the scene canvas and offers "View scene" elsewhere.
        /// </summary>
        private void ActiveSceneContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            if (StudioUIManager.uiContextManager.mainStudioCanvas.Value == MainStudioCanvas.Scene)
            {
                var menuItemText = StudioUIManager.uiContextManager.isInPresentationMode.Value ? "Exit presentation mode" : "Enter presentation mode";
                
                activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                    ContextMenuItem(menuItemText, StudioUIManager.uiContextManager.TogglePresentationMode, true, null, null, true, false,  false));
            }
            else
            {
                activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                    ContextMenuItem("View scene", GoToSceneCanvas, true, null, null, true, false,  false));
            }
            
            activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem("Close scene", CloseActiveScene, true, null, null, true, false,  false));

            activeSceneContextMenu.AddDividerLine();
            // Rename and Delete receive _canModifyDeleteScene as their third argument, and Copy
            // receives the user's canCreate flag, so these items follow permissions rather than
            // always being true like the others.
            activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem("Rename scene", OpenRenameScenePanel, _canModifyDeleteScene, null, null, true, false,  false));
            activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem("Copy scene", OpenCopyScenePanel, _loginAPI.user.canCreate, null, null, true, false,  false));
            activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem("Delete scene", DeleteActiveScene, _canModifyDeleteScene, null, null, true, false,  false));
            
            activeSceneContextMenu.AddDividerLine();
            activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                ContextMenuItem("Copy scene ID to clipboard", CopySceneIdToClipboard, true, null, null, true, false,  false));

            // Debug entries appear only when hidden scene options are visible; the save item gets
            // _activeScene != null as its third argument.
            if (HideFeaturesManager.hiddenSceneOptions.isVisible.Value)
            {
                activeSceneContextMenu.AddDividerLine("Debug options");
                activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                    ContextMenuItem("Save active scene world to file", () =>
                    {
                        StudioRuntimeUnity.SaveSceneWorldToFile(_activeScene);
                    }, _activeScene != null, null, null, true, false,  false));
                activeSceneContextMenu.AddMenuItem(new Models.Sources.ContextMenu.
                    ContextMenuItem(StudioUIManager.config.isRendering3DLines.Value ? "Disable 3D lines" : "Enable 3D lines" , () =>
                    {
                        // Flips the flag using its current value at click time, not the value used
                        // to choose the label.
                        StudioUIManager.config.isRendering3DLines.Value = !StudioUIManager.config.isRendering3DLines;
                    }, true, null, null, true, false,  false));
            }
        }
        
        #endregion

        /// <summary>
        /// A non-null scene resolves its dashboard scene, edit permission and project from the
        /// dashboard data; Find yields null when the project id is not in the loaded list. A null
        /// scene clears every scene-related field, including the active clip, so MainName and
        /// SecondaryName fall back to empty and null.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene activeScene)
        {
            _activeScene = activeScene;
            if (_activeScene != null)
            {
                _loadedScene = _dashboardAPI.GetSceneFromId(_activeScene.projectId, _activeScene.sceneId);
                _canModifyDeleteScene = _dashboardAPI.CanModifyOrDeleteAsset(_loginAPI.user, _loadedScene);
                _loadedProject = _dashboardAPI.dashboardData.projects.Find(x => x.project_id == _activeScene.projectId);
                
            }
            else
            {
                _loadedScene = null;
                _canModifyDeleteScene = false;
                _loadedProject = null;
                _activeScene = null;
                _activeClip = null;
            }
            
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// async void handler, so its caller cannot await it. Failures of the asset count request
        /// are caught and logged inside UpdateNumberOfAssets.
        /// </summary>
        private async void CommercialManager_onAssetChanged(object sender, EventArgs e)
        {
            await UpdateNumberOfAssets();
        }
        
        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        private void MainStudioCanvas_onValueChanged(object sender, MainStudioCanvas mainStudioCanvas)
        {
            _currentStudioCanvas = mainStudioCanvas;
            RaiseOnValueChanged();
        }
        
        private void IsInPresentationMode_onValueChanged(object sender, bool isInPresentationMode)
        {
            IsInPresentationMode = isInPresentationMode;
            RaiseOnValueChanged();
        }

        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void StudioUIManager_onUserAvatarUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Ignores updates for other scenes; a refresh happens only when the updated scene equals
        /// the one currently loaded.
        /// </summary>
        private void DashboardAPI_onSceneUpdated(object sender, RmpScene e)
        {
            if (_loadedScene != null && _loadedScene == e)
            {
                RaiseOnValueChanged();
            }
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            _activeClip = args.ActiveUIClip;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Does nothing while uiContextManager reports a blocking state. On the dashboard canvas it
        /// selects Home; from any other canvas it pauses playback and switches the canvas only,
        /// leaving the dashboard panel selection unchanged, unlike GoToDashboardHome.
        /// </summary>
        private void SwitchToDashboardHomePanel()
        {
            if(StudioUIManager.uiContextManager.BlockActionInStates())
                return;
            
            if (StudioUIManager.uiContextManager.mainStudioCanvas.Value == MainStudioCanvas.Dashboard)
            {
                StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);
            }
            else
            {
                _worldAnimationControllerEventVariable.Value?.Pause();
                StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);    
            }
        }
        
        private void CopySceneIdToClipboard()
        {
            // Each menu action below throws NullReferenceException naming the field when no scene
            // is loaded, rather than acting on nothing.
            if(_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            
            // The null-conditional copies null to the clipboard when the scene has no id object.
            GUIUtility.systemCopyBuffer = _loadedScene.scene_id?.Value;
            NotificationSystem.Log($"Scene ID ({_loadedScene.scene_id}) copied to clipboard");
        }
        
        private void OpenRenameScenePanel()
        {
            if(_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
             
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateScenePanel(ActionType.EDIT, _loginAPI.user, _loadedScene, null);
        }
        
        private void OpenCopyScenePanel()
        {
            if(_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateScenePanel(ActionType.COPY, _loginAPI.user, _loadedScene, null);
        }
        
        private void DeleteActiveScene()
        {
            if (_loadedScene == null) throw new NullReferenceException(nameof(_loadedScene));
            // Removal goes through DashboardPresenter; this panel only clears its fields later, if
            // a scene-loaded event with null arrives.
            DashboardPresenter.instance.RequestRemoveScene(_loadedScene);
        }
        
        /// <summary>
        /// The plan type is stored before the await, so ShowStarterPlanUpsell is correct even while
        /// the count is pending. When the count is fetched, RaiseOnValueChanged runs twice: once
        /// inside UpdateNumberOfAssets and once here.
        /// </summary>
        private async void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            _studioTeamPlanType = entitlements.PlanType;
            await UpdateNumberOfAssets();
            
            RaiseOnValueChanged();
        }

        private async Task UpdateNumberOfAssets()
        {
            // Returns without raising a change when the asset count feature is hidden or no team
            // is selected, leaving the previous count in place.
            if(!HideFeaturesManager.assetCount.isVisible.Value || _teamAPI.selectedTeamId == null)
                return;

            try
            {
                // Offline, the count becomes 0 without calling the commercial manager; online, it
                // awaits the request and takes its asset_count.
                _numberOfAssetsStored = _internetConnectivityManager.hasInternetConnectivity ?
                    (await _commercialManager.GetTeamAssetCount(_teamAPI.selectedTeamId)).asset_count : 0;
            }
            catch (Exception e)
            {
                // Logs with the team id as a structured property, then resets the count to 0 so
                // the header shows a number rather than a stale value.
                _logger.Error(e, "Failed to get asset count for {TeamID}}", _teamAPI.selectedTeamId);
                _numberOfAssetsStored = 0;
            }
            
            RaiseOnValueChanged();
        }
    }
}
