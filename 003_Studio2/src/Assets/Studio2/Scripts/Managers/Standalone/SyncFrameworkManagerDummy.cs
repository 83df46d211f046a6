/*
 * Implements ISyncFrameworkManager with fixed answers and no syncing: both date getters return the
 * local time at the moment of the call, GetDashboardSyncingItems returns a new empty list each
 * time, syncStatus is a get-only auto-property that keeps its type's default value, and the three
 * events are declared but never raised in this class.
 */
using System;
using Entities.Abstractions.Generics;
using StudioRuntimes.Managers;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.Managers.Standalone
{
    public class SyncFrameworkManagerDummy : ISyncFrameworkManager
    {
        public event EventHandler<ConnectionStatusChangedEventArgs> onConnectionStateChanged;
        public event EventHandler<SyncProgressChangedEventArgs> onSyncProgressUpdated;
        public event EventHandler<SyncingCompletedArgs> onSyncingCompleted;
        
        public DateTime? GetLastSyncedDate()
        {
            return DateTime.Now;
        }

        public DateTime GetTokenExpirationDate()
        {
            return DateTime.Now;
        }

        public EventList<SyncingDashboardItem> GetDashboardSyncingItems()
        {
            var syncingItems = new EventList<SyncingDashboardItem>();
            return syncingItems;
        }

        public EventList<SyncedScene> GetSceneSyncingData()
        {
            throw new NotImplementedException();
        }

        public SyncStatus syncStatus { get; }
    }
}
