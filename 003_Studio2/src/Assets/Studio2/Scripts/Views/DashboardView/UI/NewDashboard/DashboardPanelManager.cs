/*
 * Keeps the dashboard's panel state for the UI: which dashboard panel is selected, whether each
 * tab may be shown, and the user, team and tooltip strings the dashboard displays. The selection
 * itself lives in StudioUIManager.uiContextManager; this class reads it through
 * selectedDashboardPanel and writes it through SetDashboardPanel. Awake subscribes to login, team,
 * team-data, entitlement, project, connectivity and selection events plus two keyboard shortcuts,
 * and OnDestroy removes the same set. Each handler caches what it needs and calls
 * RaiseOnValueChanged so bound views re-read the computed properties. Tab availability is decided
 * by IsPanelAvailable against three whitelists.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.DashboardView.UI;
using Assets.Studio2.Scripts.Views.LibraryView;
using Assets.Studio2.Scripts.Views.UI.DashboardView;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.MotionLibrary.LocalFilesystem;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Views.LibraryView;
using System;
using System.Collections.Generic;
using UnityEngine;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;

namespace Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardPanelManager : SerializedPropertyBase
    {
        /// <summary>
        /// Copied from the entitlements' DisableSyncing flag in SetCommercialManagerValues; while
        /// true, only panels in _disabledSyncingViews count as available.
        /// </summary>
        private bool _syncingDisabled = false;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.IInternetConnectivityManager)]
        private readonly IInternetConnectivityManager _internetConnectivityManager;

        /// <summary>
        /// Nothing is stored here: every read goes to the shared event variable on
        /// uiContextManager, so other code that changes the panel is seen immediately.
        /// </summary>
        public IEventVariable<DashboardPanelsEnum> selectedDashboardPanel
        {
            get
            {
                return StudioUIManager.uiContextManager.selectedDashboardPanelView;
            }
        }

        /// <summary>
        /// The selected enum value cast to its underlying integer.
        /// </summary>
        public int selectedDashboardPanelInt
        {
            get
            {
                return (int)selectedDashboardPanel.Value;
            }
        }

        public string TeamName { get; private set; }
        public string TeamPlan { get; private set; }
        public string UserName { get; private set; }

        public string UserEmail { get; private set; }
        public string GreetingsText { get; private set; }
        public string CreateProjectButtonTooltipText { get; private set; }
        public string CreateSceneButtonTooltipText { get; private set; }
        /// <summary>
        /// Null when the selected panel passes IsPanelAvailable, otherwise the first failing
        /// reason; for example, offline with Samples selected gives "Not available while offline",
        /// because Samples is not in _offlinePanelViews.
        /// </summary>
        public string PanelUnavailableText
        {
            get
            {
                if (!IsPanelAvailable(selectedDashboardPanel.Value, out string reason))
                {
                    return reason;
                }
                return null;
            }
        }
        public bool HomePanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Home;

        public bool IsHomeTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Home, out _);

        /// <summary>
        /// SingleProject counts as the Projects tab, so the tab stays highlighted while a single
        /// project is open.
        /// </summary>
        public bool ProjectPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Projects || selectedDashboardPanel.Value == DashboardPanelsEnum.SingleProject;
        public bool IsProjectTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Projects, out _);
        public bool MotionLibraryPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.MotionLibrary;
        public bool IsMotionLibraryTabAvailable => IsPanelAvailable(DashboardPanelsEnum.MotionLibrary, out _);
        public bool SamplesPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.Samples;
        public bool IsSamplesTabAvailable => IsPanelAvailable(DashboardPanelsEnum.Samples, out _);
        public bool TeamLibraryPanelSelected => selectedDashboardPanel.Value == DashboardPanelsEnum.TeamLibrary;
        public bool IsTeamLibraryTabAvailable => IsPanelAvailable(DashboardPanelsEnum.TeamLibrary, out _);
        /// <summary>
        /// Also requires the selected project to be user-modifiable; it reads selectedProject.Value
        /// only after SingleProject is confirmed as the current panel.
        /// </summary>
        public bool NewSceneButtonAvailable => selectedDashboardPanel.Value == DashboardPanelsEnum.SingleProject
                                               && StudioUIManager.config.selectedProject.Value.IsUserModifiable();

        public bool NewProjectButtonAvailable => selectedDashboardPanel.Value == DashboardPanelsEnum.Projects;
        /// <summary>
        /// Stays false until StudioRuntimeUnity_onTeamDataLoaded copies canCreate from the
        /// logged-in user.
        /// </summary>
        public bool CanAddProjectAndScenes { get; private set; } = false;

        public bool RefreshDataButtonAvailable { get => _refreshButtonViews.Contains(selectedDashboardPanel.Value); }
        public bool IsConnectionOffline { get; private set; }

        public bool PanelUnavailable { get => !string.IsNullOrWhiteSpace(PanelUnavailableText); }

        /// <summary>
        /// Panels that show a refresh-data button; SingleProject is included so a project's scenes
        /// can be refreshed as well.
        /// </summary>
        private readonly List<DashboardPanelsEnum> _refreshButtonViews = new List<DashboardPanelsEnum>()
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject,
            DashboardPanelsEnum.Samples
        };

        /// <summary>
        /// Whitelist used while offline; any panel not listed here gets the offline reason.
        /// </summary>
        private readonly List<DashboardPanelsEnum> _offlinePanelViews = new List<DashboardPanelsEnum>()
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject
        };

        /// <summary>
        /// Whitelist used when the team's plan disables syncing; Samples is absent, so it becomes
        /// unavailable in that case.
        /// </summary>
        private readonly List<DashboardPanelsEnum> _disabledSyncingViews = new List<DashboardPanelsEnum>()
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject,
            DashboardPanelsEnum.TeamLibrary,
            DashboardPanelsEnum.MotionLibrary
        };

        /// <summary>
        /// Whitelist used when the commercial manager reports a public test environment.
        /// </summary>
        private readonly List<DashboardPanelsEnum> _publicTestEnvironmentViews = new List<DashboardPanelsEnum>()
        {
            DashboardPanelsEnum.Home,
            DashboardPanelsEnum.Projects,
            DashboardPanelsEnum.SingleProject,
            DashboardPanelsEnum.Samples
        };

        private ILogger _logger;

        /// <summary>
        /// Subscriptions are paired one to one with removals in OnDestroy; adding an event here
        /// without removing it there would leave this destroyed object subscribed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardPanelManager>().WithUnityContext(this);
            _loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
            StudioRuntimeUnity.onTeamDataLoaded += StudioRuntimeUnity_onTeamDataLoaded;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Applies the entitlements that already exist, so TeamPlan and _syncingDisabled are
            // set even if no change event ever fires.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
            _dashboardAPI.onProjectAdded += DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted += DashboardAPI_onProjectDeleted;

            _internetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            // Seeded from the current connectivity so availability is right before the first
            // connectivity-change event.
            IsConnectionOffline = !_internetConnectivityManager.hasInternetConnectivity;

            selectedDashboardPanel.onValueChanged += SelectedDashboardPanelView_onValueChanged;

            // The string ids must match the ones used in OnDestroy, or the handlers stay
            // registered.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("create-new-scene", OpenCreateNewScenePanel);
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("create-new-project", OpenCreateNewProjectPanel);
        }

        private void OnDestroy()
        {
            _loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
            StudioRuntimeUnity.onTeamDataLoaded -= StudioRuntimeUnity_onTeamDataLoaded;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
            _dashboardAPI.onProjectAdded -= DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted -= DashboardAPI_onProjectDeleted;

            _internetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;
            selectedDashboardPanel.onValueChanged -= SelectedDashboardPanelView_onValueChanged;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("create-new-scene", OpenCreateNewScenePanel);
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("create-new-project", OpenCreateNewProjectPanel);
        }

        /// <summary>
        /// Whenever any panel other than SingleProject becomes selected, the selected project is
        /// cleared, so scene creation and NewSceneButtonAvailable cannot act on a project that is
        /// no longer open. Almost every public property depends on the selection, hence the
        /// unconditional raise.
        /// </summary>
        private void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum selectedDashboardPanel)
        {
            if (selectedDashboardPanel != DashboardPanelsEnum.SingleProject)
            {
                StudioUIManager.ClearSelectedProject();
            }

            RaiseOnValueChanged();
        }

        private void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool isOnline)
        {
            IsConnectionOffline = !isOnline;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// No project data is cached here; the raise only makes bound views re-read.
        /// </summary>
        private void DashboardAPI_onProjectDeleted(object sender, RmpProject e)
        {
            RaiseOnValueChanged();
        }

        private void DashboardAPI_onProjectAdded(object sender, RmpProject e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// A team switch forces the main canvas to the dashboard and resets the panel to Home
        /// before storing the new team name.
        /// </summary>
        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Dashboard);
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Home);
            TeamName = args.Team.name;
        }

        /// <summary>
        /// These values feed GreetingsText, which is built later in
        /// StudioRuntimeUnity_onTeamDataLoaded.
        /// </summary>
        private void LoginAPI_onUserLoginSuccess(object sender, EventArgs e)
        {
            UserName = _loginAPI.user.displayName;
            UserEmail = _loginAPI.user.email;
        }

        private void StudioRuntimeUnity_onTeamDataLoaded(object sender, EventArgs e)
        {
            // Uses only the first word of the display name: "First Last" at 09:00 gives "Good
            // morning, First". If UserName is still null, the result is "Good morning, " with
            // nothing after the comma.
            GreetingsText = $"{GreetingsTextDependingOnLocaltime()}, {UserName?.Split(' ')[0]}";
            CanAddProjectAndScenes = _loginAPI.user.canCreate;
            // The tooltips are null when creation is allowed, so no tooltip shows; otherwise they
            // name the user's role in bold rich text.
            CreateProjectButtonTooltipText = CanAddProjectAndScenes ? null : $"Cannot create projects with team role '<b>{_loginAPI.user.role}</b>'";
            CreateSceneButtonTooltipText = CanAddProjectAndScenes ? null : $"Cannot create scenes with team role '<b>{_loginAPI.user.role}</b>'";
            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        /// <summary>
        /// Reached both from Awake and from entitlement-change events; it updates the plan label
        /// and the syncing flag that IsPanelAvailable reads.
        /// </summary>
        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            TeamPlan = entitlements.PlanType.GetDescription();
            _syncingDisabled = entitlements.DisableSyncing;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Hours 5–11 give morning, 12–17 give afternoon, and everything else (18–23 and 0–4) gives
        /// evening; for example, 04:59 gives "Good evening".
        /// </summary>
        private string GreetingsTextDependingOnLocaltime()
        {
            var greeting = "";
            var date = DateTime.Now.ToLocalTime();
            if (date.Hour >= 5 && date.Hour < 12)
            {
                greeting = "Good morning";
            }
            else if (date.Hour >= 12 && date.Hour < 18)
            {
                greeting = "Good afternoon";
            }
            else
            {
                greeting = "Good evening";
            }

            return greeting;
        }

        /// <summary>
        /// Opens the shared create/update floating panel in CREATE mode for the logged-in user,
        /// passing null for the third argument. It is also bound to the "create-new-project"
        /// shortcut.
        /// </summary>
        public void OpenCreateNewProjectPanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateProjectPanel(ActionType.CREATE, _loginAPI.user, null);
        }

        /// <summary>
        /// Passes the selected project's id, or null when no project is selected, because both
        /// conditional accesses short-circuit.
        /// </summary>
        public void OpenCreateNewScenePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL).OpenCreateUpdateScenePanel(ActionType.CREATE, _loginAPI.user, null, StudioUIManager.config.selectedProject.Value?.project_id?.Value);
        }

        /// <summary>
        /// The checks run in a fixed order and only the first match is kept. Offline and syncing
        /// disabled while on TeamLibrary gives the offline reason. Online with syncing disabled
        /// while on Samples gives the syncing reason. The method returns true only when no reason
        /// was set.
        /// </summary>
        private bool IsPanelAvailable(DashboardPanelsEnum panel, out string reason)
        {
            reason = null;
            if (IsConnectionOffline && !_offlinePanelViews.Contains(panel))
            {
                reason = "Not available while offline";
            }
            else if (_syncingDisabled && !_disabledSyncingViews.Contains(panel))
            {
                reason = "Only available with cloud syncing enabled";
            }
            else if (_commercialManager.IsPublicTestEnvironment && !_publicTestEnvironmentViews.Contains(panel))
            {
                reason = "Not available on Public Test environments";
            }

            return string.IsNullOrWhiteSpace(reason);
        }

        /// <summary>
        /// Writes to the shared ui context rather than to a field here, so all readers of the
        /// selection see the change.
        /// </summary>
        public void SetSelectedPanel(DashboardPanelsEnum enumValue)
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(enumValue);
        }

        public void GoToDashboardHome()
        {
            SetSelectedPanel(DashboardPanelsEnum.Home);
        }

        public void OpenMolibDownloadFolder()
        {
            LibraryUiManager.OpenDownloadFolderPath();
        }
    }
}
