/*
 * Keeps the projects panel's list of scene entries in step with a scene data source. A filter rule
 * applies the current user, the saved sort order and a maximum count.
 * LimitActiveChildrenInViewport reports how many entries fit, and the manager feeds that count
 * back into the rule. Setup happens in OnInstantiate and OnDestroyed instead of Awake and
 * OnDestroy. Initialize then supplies the APIs, user and data source that every created entry
 * receives through UpdateStudioData. Project selection, the own-scenes toggle and scene additions
 * or deletions all trigger a refilter. An entry's open request is turned into a scene load, with
 * errors shown in a popup.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using JalvorixSession.models;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardSceneManager : global::Studio2.Scripts.Models.EntryGenericInstancer<DashboardSceneEntry>, IAmInstantiated
    {
        /// <summary>
        /// Carries the entry count after each entry is created or destroyed.
        /// </summary>
        public event EventHandler<int> onEntryCountChanged;
        public event EventHandler<int> onMaxEntriesAllowedChanged;

        LimitActiveChildrenInViewport _limitActiveChildren;
        DashboardTeamProjectScenesRule _projectScenesRule = new();
        /// <summary>
        /// Selects which panel's saved sorting option the rule uses.
        /// </summary>
        readonly DashboardPanelsEnum _thisPanel = DashboardPanelsEnum.Projects;

        IDashboardAPI _dashboardAPI;
        ITeamAPI _teamAPI;
        StudioUser _currentUser;

        Serilog.ILogger _logger;

        /// <summary>
        /// Left empty so the base setup runs only when OnInstantiate calls base.Awake.
        /// </summary>
        protected override void Awake()
        {
            
        }

        /// <summary>
        /// Left empty; base.OnDestroy runs from OnDestroyed instead.
        /// </summary>
        protected override void OnDestroy()
        {
            
        }

        public void OnInstantiate()
        {
            base.Awake();
            
            _logger = Logger.GetLogger<DashboardSceneManager>();
            _projectScenesRule.SetSortingOption(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(_thisPanel));
            // With the max range on, the rule caps how many scenes pass; the cap is set later from
            // the viewport limiter.
            _projectScenesRule.SetApplyMaxRange(true);
            SetFilterRule(_projectScenesRule);
            StudioUIManager.onSceneThumbnailUpdated += StudioUIManager_onSceneThumbnailUpdated;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;
            StudioUIManager.config.selectedProject.onValueChanged += SelectedProject_onValueChanged;
            
            // Created last because it needs the rule that is already set up, plus the prefab and
            // container from the base.
            _limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource,
                container, _projectScenesRule);
            _limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
        }

        public void OnDestroyed()
        {
            base.OnDestroy();
            StudioUIManager.onSceneThumbnailUpdated -= StudioUIManager_onSceneThumbnailUpdated;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
            StudioUIManager.config.selectedProject.onValueChanged -= SelectedProject_onValueChanged;
            if (_limitActiveChildren != null)
            {
                _limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
                _limitActiveChildren.Dispose();
            }

            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
                _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
            }
        }

        /// <summary>
        /// OnEntryToBeCreated hands each new entry the fields set by Initialize, so entries created
        /// before Initialize would get null APIs and user. The count event fires only after
        /// UpdateStudioData finishes, with entries.Count at that moment.
        /// </summary>
        protected override async void OnEntryToBeCreated(DashboardSceneEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onSceneOpen += Entry_onSceneOpen;

            await entry.UpdateStudioData(_logger, _dashboardAPI, _teamAPI, _currentUser);
            
            onEntryCountChanged?.Invoke(this, entries.Count);
        }
        
        protected override void OnEntryToBeDestroyed(DashboardSceneEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            
            entry.onSceneOpen -= Entry_onSceneOpen;
         
            onEntryCountChanged?.Invoke(this, entries.Count);
        }

        /// <summary>
        /// For example, if 12 entries fit the viewport, the rule's range becomes 12, the list is
        /// refiltered, and listeners receive 12.
        /// </summary>
        void LimitActiveChildren_onMaxVisibleChildrenChanged(object sender, int maxChildren)
        {
            _projectScenesRule.UpdateMaxRangeValue(maxChildren);
            FilterDataSource();
            onMaxEntriesAllowedChanged?.Invoke(this, maxChildren);
        }

        /// <summary>
        /// Finds the entry showing the updated scene by ID; if no entry shows it, nothing happens.
        /// </summary>
        async void StudioUIManager_onSceneThumbnailUpdated(object sender, SceneId sceneId)
        {
            var scene = entries.FirstOrDefault(scene => scene.value.scene_id == sceneId);
            if (scene != null)
            {
                await scene.UpdateSceneThumbnail();
            }
        }

        void ShowOwnScenesOnly_onValueChanged(object sender, bool e)
        {
            FilterDataSource();
        }

        void SelectedProject_onValueChanged(object sender, RmpProject e)
        {
            FilterDataSource();
        }

        void DashboardAPI_onSceneDeleted(object sender, RmpScene e)
        {
            FilterDataSource();
        }

        void DashboardAPI_onSceneAdded(object sender, RmpScene e)
        {
            FilterDataSource();
        }

        /// <summary>
        /// This also subscribes to scene additions and deletions, so each call should be balanced
        /// by DeInitialize or OnDestroyed.
        /// </summary>
        public void Initialize(IDashboardAPI dashboardAPI, ITeamAPI teamAPI, StudioUser currentUser,
            EventList<RmpScene> scenesDatasource)
        {
            _dashboardAPI = dashboardAPI;
            _dashboardAPI.onSceneAdded += DashboardAPI_onSceneAdded;
            _dashboardAPI.onSceneDeleted += DashboardAPI_onSceneDeleted;
            _teamAPI = teamAPI;
            _currentUser = currentUser;
            // The rule receives the user before the data source is set, because the first
            // filtering needs it.
            _projectScenesRule.UpdateUser(_currentUser);

            SetDataSource(scenesDatasource);
        }

        /// <summary>
        /// Removes only the API subscriptions; everything hooked up in OnInstantiate stays until
        /// OnDestroyed.
        /// </summary>
        public void DeInitialize()
        {
            if (_dashboardAPI != null)
            {
                _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
                _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
            }
        }

        /// <summary>
        /// A sender that is not an entry throws, and the general catch reports it as a
        /// LoadingSceneException with a null scene ID, since scene is still null. An
        /// ErrorCodeException is shown as it is.
        /// </summary>
        async void Entry_onSceneOpen(object sender, EventArgs e)
        {
            RmpScene scene = null;
            
            try
            {
                var entry = sender as DashboardSceneEntry;
                if (entry == null)
                {
                    throw new ArgumentException("sender is not a valid DashboardSceneEntry");
                }

                scene = entry.value;
                await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW, true);
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(new LoadingSceneException(scene?.scene_id, exception), transform);
            }
        }
    }
}
