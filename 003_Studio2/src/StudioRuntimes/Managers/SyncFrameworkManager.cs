using System;

namespace StudioRuntimes.Managers
{
    /// <summary>
    /// The sync state the header shows: the team data is synced while the backend can be reached (Online) and kept
    /// locally while it cannot (Offline); each change of connectivity is announced as a change of connection state.
    /// </summary>
    public class SyncFrameworkManager : ISyncFrameworkManager
    {
        public event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;

        private readonly IInternetConnectivityManager _internetConnectivityManager;

        public SyncStatus syncStatus => _internetConnectivityManager.hasInternetConnectivity ? SyncStatus.Online : SyncStatus.Offline;

        public SyncFrameworkManager(IInternetConnectivityManager internetConnectivityManager)
        {
            _internetConnectivityManager = internetConnectivityManager;
            _internetConnectivityManager.onInternetConnectivityChanged += (_, _) =>
                onConnectionStateChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(syncStatus));
        }
    }
}
