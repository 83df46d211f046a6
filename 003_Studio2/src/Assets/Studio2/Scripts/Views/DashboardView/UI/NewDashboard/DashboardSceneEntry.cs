/*
 * Shows one scene on the dashboard and works out what the current user may do with it. The scene
 * data comes from the base class's `value`. OnEntryStart hooks up the right-click menu and
 * connectivity changes. UpdateStudioData then stores the APIs and user and resolves the creator
 * name, permissions, offline availability and project name. After that it subscribes to scene and
 * project updates and loads the thumbnail. Each change ends in RaiseOnValueChanged so the view
 * re-reads the computed properties. OnEntryDestroyed removes every subscription made here.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Entities.Persistence.Notifications;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using Amazon.CognitoIdentityProvider.Model;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    [RequireComponent(typeof(Studio2.Scripts.UI.MultiImageButton.MultiImageButton))]
    [RequireComponent(typeof(RightClickContextMenu))]
    public class DashboardSceneEntry : DashboardBaseSceneEntry
    {
        /// <summary>
        /// Raised by OpenScene; the listener, not this entry, actually loads the scene.
        /// </summary>
        public event EventHandler onSceneOpen;

        RightClickContextMenu _rightClickContextMenu;

        /// <summary>
        /// The fields below stay null or false until UpdateStudioData runs, so a menu opened before
        /// then shows rename, copy and delete with a false flag.
        /// </summary>
        IDashboardAPI _dashboardAPI;
        StudioUser _currentUser;
        bool _canModifyDelete;
        string _creatorUsername;
        bool _createdByLoggedInUser;
        bool _isSceneDataDownloaded;
        bool _canCopyScene;

        Serilog.ILogger _logger;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            _rightClickContextMenu = GetComponent<RightClickContextMenu>();

            _rightClickContextMenu.onContextMenuOpen += RightClickContextMenu_onContextMenuOpen;
            
            StudioRuntimeUnity.internetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            
            RaiseOnValueChanged();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            
            _rightClickContextMenu.onContextMenuOpen -= RightClickContextMenu_onContextMenuOpen;
            StudioRuntimeUnity.internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;

            // _dashboardAPI is only set by UpdateStudioData, so this check skips unsubscribing
            // when that never ran.
            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneUpdated -= DashboardAPI_onSceneUpdated;
                _dashboardAPI.onProjectUpdated -= DashboardAPI_onProjectUpdated;
            }
        }

        public async Task UpdateStudioData(Serilog.ILogger logger, IDashboardAPI dashboardAPI, ITeamAPI teamAPI, StudioUser currentUser)
        {
            _logger = logger.ForContext<DashboardSceneEntry>().WithUnityContext(this);
            _currentUser = currentUser;
            _dashboardAPI = dashboardAPI;

            // A failed creator lookup falls back to "N/A" so the entry still renders; a missing
            // user is logged as a warning, any other failure as an error.
            try
            {
                _creatorUsername = teamAPI.GetTeamUsernameById(value.created_by);
            }
            catch (UserNotFoundException e)
            {
                _creatorUsername = "N/A";
                _logger.Warning(e, "User {UserId} cannot be found in team {TeamID} - has probably been removed",
                    value.created_by, teamAPI.selectedTeamId);
            }
            catch (Exception e)
            {
                _creatorUsername = "N/A";
                _logger.Error(e, "Could not find user {UserId} in team {TeamID}", value.created_by, teamAPI.selectedTeamId);
            }

            _createdByLoggedInUser = currentUser.userId == value.created_by;
            _canModifyDelete = _dashboardAPI.CanModifyOrDeleteAsset(currentUser, value);
            
            // This is awaited before GetCanCopyScene because that method reads
            // _isSceneDataDownloaded.
            _isSceneDataDownloaded = await StudioRuntimeUnity.IsSceneAvailableOffline(value);

            _canCopyScene = GetCanCopyScene();
            
            _dashboardAPI.onSceneUpdated += DashboardAPI_onSceneUpdated;
            _dashboardAPI.onProjectUpdated += DashboardAPI_onProjectUpdated;
            
            ProjectName = GetProjectName();
            // The thumbnail is awaited so the final RaiseOnValueChanged comes after it has been
            // set or its failure logged.
            await UpdateSceneThumbnail();
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Exceptions are caught and logged here, so callers such as the manager's thumbnail
        /// handler never see a failure.
        /// </summary>
        public async Task UpdateSceneThumbnail()
        {
            try
            {
                SetSceneThumbnail(await StudioUIManager.GetSceneThumbnail(value));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set scene thumbnail");
            }
        }

        /// <summary>
        /// Runs each time the menu opens, so the items reflect the flags at that moment; the last
        /// argument passes each action's current availability, and copying the ID always passes
        /// true.
        /// </summary>
        void RightClickContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Open scene",
                new Action(OpenScene), 
                IsAvailableToOpen));
            
            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Rename scene",
                new Action(OpenRenameScenePanel),
                _canModifyDelete));

            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Copy scene",
                new Action(OpenCopyScenePanel),
                _canCopyScene));

            _rightClickContextMenu.AddDividerLine();

            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Delete scene",
                new Action(OpenDeleteSceneConfirmPanel),
                _canModifyDelete));

            _rightClickContextMenu.AddDividerLine();

            _rightClickContextMenu.AddMenuItem(new ContextMenuItem("Copy scene ID to clipboard",
                new Action(CopySceneIdToClipboard),
                true));
        }
        
        /// <summary>
        /// Only an update to this scene's project recomputes the cached ProjectName; other projects
        /// are ignored.
        /// </summary>
        void DashboardAPI_onProjectUpdated(object sender, RmpProject project)
        {
            if (project.project_id == this.value.project_id)
            {
                ProjectName = GetProjectName();
                RaiseOnValueChanged();
            }
        }

        /// <summary>
        /// No fields need recomputing because DescriptionText and SceneUnavailableTooltip are
        /// evaluated on every read; re-raising is enough.
        /// </summary>
        void DashboardAPI_onSceneUpdated(object sender, RmpScene scene)
        {
            if (scene.scene_id == this.value.scene_id)
            {
                RaiseOnValueChanged();
            }
        }

        /// <summary>
        /// Going online or offline can change whether copying is allowed, so the offline check is
        /// redone before the copy flag is recomputed.
        /// </summary>
        async void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
        {
            _isSceneDataDownloaded = await StudioRuntimeUnity.IsSceneAvailableOffline(value);
            _canCopyScene = GetCanCopyScene();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Returns "N/A" on any lookup failure; the log reads the team ID from the global config,
        /// not from the API.
        /// </summary>
        string GetProjectName()
        {
            try
            {
                return _dashboardAPI.GetProjectNameFromId(value.project_id);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Could not find project with ID {ProjectID} in team ID {TeamID}",
                    value.project_id, StudioUIManager.config.selectedTeam.Value.team_id);
                return "N/A";
            }
        }
        
        /// <summary>
        /// Copying needs a user with canCreate, plus either connectivity or locally downloaded
        /// data. For example, an offline user with canCreate and a downloaded scene gets true, but
        /// the same user without the download gets false.
        /// </summary>
        bool GetCanCopyScene()
        {
            if (_currentUser == null || _currentUser.canCreate == false)
            {
                return false;
            }

            if (!StudioRuntimeUnity.internetConnectivityManager.hasInternetConnectivity && !_isSceneDataDownloaded)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// A null result means the scene can be opened. The offline-without-data message is checked
        /// first, so it wins even for the creator. Online, a scene by someone else gets the "only
        /// by" message unless the viewer feature flag is on.
        /// </summary>
        string GetIsAvailableToOpenTooltip()
        {
            if (!StudioRuntimeUnity.internetConnectivityManager.hasInternetConnectivity && !_isSceneDataDownloaded)
            {
                return "Scene data has not been downloaded";
            }
            
            if (_createdByLoggedInUser || FeatureFlags.TeamSharedScenes.UseOpenSceneAsViewer)
            {
                return null;
            }
            else
            {
                return $"Can only be opened by <b>{_creatorUsername}</b>";
            }
        }

        /// <summary>
        /// True exactly when the tooltip is null, empty or whitespace.
        /// </summary>
        public bool IsAvailableToOpen => string.IsNullOrWhiteSpace(SceneUnavailableTooltip);

        /// <summary>
        /// Set by UpdateStudioData and by matching project updates.
        /// </summary>
        public string ProjectName { get; private set;  }
        
        /// <summary>
        /// Computed on each read, so the relative time is current whenever the view refreshes.
        /// </summary>
        public string DescriptionText => $"Updated {TimeHelper.GetTimeAgo(value.last_modified)} by {_creatorUsername}</b>";

        public string SceneUnavailableTooltip => GetIsAvailableToOpenTooltip();
        
        public void OpenScene()
        {
            onSceneOpen?.Invoke(this, EventArgs.Empty);
        }

        public void OpenRenameScenePanel()
        {
            var updateScenePanel = FloatingPanel.Get<Views.UI.DashboardView.UI.CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL);
            
            updateScenePanel.OpenCreateUpdateScenePanel(ActionType.EDIT, _currentUser, value);
        }

        public void OpenCopyScenePanel()
        {
            var updateScenePanel = FloatingPanel.Get<Views.UI.DashboardView.UI.CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL);
            
            updateScenePanel.OpenCreateUpdateScenePanel(ActionType.COPY, _currentUser, value);
        }

        public void OpenDeleteSceneConfirmPanel()
        {
            DashboardPresenter.instance.RequestRemoveScene(value);
        }

        public void CopySceneIdToClipboard()
        {
            // If scene_id is null, null is written to the clipboard.
            GUIUtility.systemCopyBuffer = value.scene_id?.Value;
            
            NotificationSystem.Log($"Scene ID ({value.scene_id}) copied to clipboard");
        }
    }
}
