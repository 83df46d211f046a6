/*
 * Current SyncStatus plus an event raised with ConnectionStatusChangedEventArgs.
 */
using System;

namespace StudioRuntimes.Managers
{
    public interface ISyncFrameworkManager
    {
        event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;
        SyncStatus syncStatus { get; }
    }
}
