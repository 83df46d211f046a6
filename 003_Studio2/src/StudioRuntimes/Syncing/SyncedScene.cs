/*
 * A type with no members; it holds no data.
 */
namespace StudioRuntimes.Syncing
{
    public class SyncedScene
    {
    }
}
