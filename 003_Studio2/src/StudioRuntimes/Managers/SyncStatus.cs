/*
 * Connection states a sync state can take, from online to error.
 */
namespace StudioRuntimes.Managers
{
    public enum SyncStatus
    {
        Online,
        Syncing,
        Offline,
        Error
    }
}
