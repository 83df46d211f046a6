/*
 * Carries the new SyncStatus to ISyncFrameworkManager.onConnectionStateChanged handlers.
 */
using System;

namespace StudioRuntimes.Managers
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public SyncStatus status { get; }

        public ConnectionStatusChangedEventArgs(SyncStatus status)
        {
            this.status = status;
        }
    }
}
