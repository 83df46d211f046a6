/*
 * An event argument type that adds no members to EventArgs.
 */
using System;

namespace StudioRuntimes.Syncing
{
    public class SyncingCompletedArgs : EventArgs
    {
    }
}
