/*
 * Keeps the popup's sync status and first-time-offline flag current, and raises the panel's
 * value-changed notification after each change so its view can redraw. Initialize may be called
 * more than once: it detaches from any earlier sync manager before attaching to the new one. It
 * then copies that manager's status at once rather than waiting for the next connection event. The
 * connection handler is removed again on destroy.
 */
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Managers;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.Views.HeaderView
{
    /// <summary>
    /// The popup under the header's sync icon: tells the user whether their data is synced, and the first time
    /// Studio goes offline explains that changes are kept and synced when it is back online.
    /// </summary>
    public class SyncStatusPopUpPanel : PopupFloatingPanelSerializedProperty
    {
        private ISyncFrameworkManager _syncFrameworkManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.SYNC_STATUS_PANEL;

        public SyncStatus SyncStatus { get; private set; }

        public bool IsFirstTimeOffline { get; private set; }

        public void Initialize(ISyncFrameworkManager syncFrameworkManager, IDashboardAPI dashboardAPI,
            IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            // Detaching first keeps a repeated Initialize from leaving a handler on the old
            // manager or subscribing the same manager twice.
            if (_syncFrameworkManager != null)
            {
                _syncFrameworkManager.onConnectionStateChanged -= SyncFrameworkManager_onConnectionStateChanged;
            }

            _syncFrameworkManager = syncFrameworkManager;
            _syncFrameworkManager.onConnectionStateChanged += SyncFrameworkManager_onConnectionStateChanged;
            // Seeds the status so the popup is correct before any connection change arrives.
            SyncStatus = _syncFrameworkManager.syncStatus;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The flag is decided by the caller; the panel only stores it and notifies its view.
        /// </summary>
        public void SetFirstTimeOfflineState(bool isFirstTimeOffline)
        {
            IsFirstTimeOffline = isFirstTimeOffline;
            RaiseOnValueChanged();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_syncFrameworkManager != null)
            {
                _syncFrameworkManager.onConnectionStateChanged -= SyncFrameworkManager_onConnectionStateChanged;
            }
        }

        private void SyncFrameworkManager_onConnectionStateChanged(object sender, ConnectionStatusChangedEventArgs args)
        {
            // Each connection change replaces the stored status with the one carried by the event.
            SyncStatus = args.status;
            RaiseOnValueChanged();
        }
    }
}
