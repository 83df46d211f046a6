/*
 * Current backend reachability and an event carrying each new value.
 */
using System;

namespace StudioRuntimes.Managers
{
    public interface IInternetConnectivityManager
    {
        event EventHandler<bool> onInternetConnectivityChanged;
        bool hasInternetConnectivity { get; }
    }
}
