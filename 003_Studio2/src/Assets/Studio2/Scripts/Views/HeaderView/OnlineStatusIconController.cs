/*
 * Keeps a header status icon's HideIcon, TooltipText and StatusIcon values in step with the sync
 * connection state and the selected team's entitlements, calling RaiseOnValueChanged after each
 * update. Awake subscribes to dashboard, connection and entitlement events and seeds the values
 * from current state, and OnDestroy removes the same three handlers. Connection changes are
 * dispatched to the main thread before being applied. The sync status popup is fetched lazily and
 * initialized in Start, and clicking the icon or the first switch to offline hands control to the
 * popup hook.
 */
using JetBrains.Annotations;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView
{
    public class OnlineStatusIconController : SerializedPropertyBase
    {
        [SerializeField] private FloatingPanelHookOnRequest syncStatusHook;
        
        [StudioInject(StudioInjectionKey.ISyncFrameworkManager)]
        private readonly ISyncFrameworkManager _syncFrameworkManager;
        
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;
        
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        private SyncStatusPopUpPanel _syncStatusPanel;

        /// <summary>
        /// Looked up once and cached, so Start, SetSyncStatus and later calls share one panel
        /// instance; Awake can reach this through SetSyncStatus before Start has run Initialize.
        /// </summary>
        private SyncStatusPopUpPanel syncStatusPanel
        {
            get
            {
                if (_syncStatusPanel == null)
                {
                    _syncStatusPanel = FloatingPanel.Get<SyncStatusPopUpPanel>(FloatingPanelIdentity.SYNC_STATUS_PANEL);
                }
                return _syncStatusPanel;
            }
        }
        
        #region PROPERTY BYTES

        public bool HideIcon { get; private set; }
        public string TooltipText { get; private set; }
        public Sprite StatusIcon { get; private set; }

        #endregion
        

        protected override void Awake()
        {
            base.Awake();
            
            // Each subscription uses the same method group that OnDestroy removes, keeping the
            // pairs matched.
            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _syncFrameworkManager.onConnectionStateChanged += SyncFrameworkManager_onConnectionStateChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged += _commercialManager_onSelectedTeamEntitlementsChanged;
            
            // Seeds both values from current state so the icon is correct before any change event
            // fires.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
            SetSyncStatus(_syncFrameworkManager.syncStatus);
        }

        private void Start()
        {
            syncStatusPanel.Initialize(_syncFrameworkManager, _dashboardAPI, _mixPanelTrackingManager);
        }

        private void OnDestroy()
        {
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _syncFrameworkManager.onConnectionStateChanged -= SyncFrameworkManager_onConnectionStateChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged -= _commercialManager_onSelectedTeamEntitlementsChanged;
        }

        #region CALLBACKS

        [UsedImplicitly] // Used implicitly in Editor as ContextMenu
        [ContextMenu("Go offline")]
        public void GoOffline()
        {
            // Goes through the real handler, so main-thread dispatch and the first-time offline
            // popup both apply, but the manager's own syncStatus is untouched and the next
            // dashboard load restores it.
            SyncFrameworkManager_onConnectionStateChanged(this, new ConnectionStatusChangedEventArgs(SyncStatus.Offline));
        }

        [UsedImplicitly] // Used implicitly in Editor as ContextMenu
        [ContextMenu("Go online")]
        public void GoOnline()
        {
            SyncFrameworkManager_onConnectionStateChanged(this, new ConnectionStatusChangedEventArgs(SyncStatus.Online));
        }
        
        [UsedImplicitly]
        public void IconClicked()
        {
            syncStatusHook.GrabControl();
        }

        #endregion


        #region EVENTS LISTENING

        private void DashboardAPI_onDashboardDataLoaded(object sender, System.EventArgs e)
        {
            // Re-reads the manager's current status rather than anything carried by the dashboard
            // event.
            SetSyncStatus(_syncFrameworkManager.syncStatus);
        }

        private void SyncFrameworkManager_onConnectionStateChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // SetSyncStatus assigns sprites and may open the popup, so it is queued onto Unity's
            // main thread whatever thread raised the event.
            AsyncThread.RunOnMainThread(() =>
            {
                SetSyncStatus(e.status);
            });
        }
        
        private void _commercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        #endregion

        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // True when the plan disables syncing, hiding the icon regardless of connection state.
            HideIcon = entitlements.DisableSyncing;
            RaiseOnValueChanged();
        }
        
        private void SetSyncStatus(SyncStatus newSyncStatus)
        {
            StatusIcon = StudioIconManager.Config.connectionStatusIcons[newSyncStatus];
            // A status with no case here throws with its name, before listeners are notified.
            TooltipText = newSyncStatus switch
            {
                SyncStatus.Error => "Sync errors",
                SyncStatus.Online => "Up to date",
                SyncStatus.Syncing => "Syncing data",
                SyncStatus.Offline => "No connection - changes will be synced next time you go online",
                _ => throw new System.NotImplementedException(newSyncStatus.ToString())
            };
            
            // One-time offline notice: the persisted flag is set and saved immediately, so the
            // first Offline opens the popup in first-time state while any later Offline only
            // updates the icon and tooltip.
            if (!StudioRuntimeUnity.playerPrefs.hasOfflineInformationBeenShown &&
                newSyncStatus == SyncStatus.Offline)
            {
                syncStatusPanel.SetFirstTimeOfflineState(true);
                StudioRuntimeUnity.playerPrefs.hasOfflineInformationBeenShown = true;
                StudioRuntimeUnity.playerPrefs.Save();
                syncStatusHook.GrabControl();
            }
            
            // One notification covers the icon, tooltip and any popup change made above.
            RaiseOnValueChanged();
        }
    }
}
