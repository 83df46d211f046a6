/*
 * Caches the result of an injected probe: each CheckConnectivity call awaits it, stores the result
 * and raises the event only when it differs from the stored one.
 */
using System;
using System.Threading.Tasks;

namespace StudioRuntimes.Managers
{
    /// <summary>Knows whether the backend can be reached, as the probe tells at each check; changes are announced.</summary>
    public class InternetConnectivityManager : IInternetConnectivityManager
    {
        public event EventHandler<bool> onInternetConnectivityChanged;

        private readonly Func<Task<bool>> _probe;

        /// <summary>
        /// Starts false, so a first probe returning false raises nothing, while a first true raises
        /// the event with true.
        /// </summary>
        public bool hasInternetConnectivity { get; private set; }

        public InternetConnectivityManager(Func<Task<bool>> probe)
        {
            _probe = probe;
        }

        public async Task<bool> CheckConnectivity()
        {
            // If the probe throws, the exception reaches the caller and the stored value stays as
            // it was.
            var isOnline = await _probe();
            if (isOnline != hasInternetConnectivity)
            {
                hasInternetConnectivity = isOnline;
                onInternetConnectivityChanged?.Invoke(this, isOnline);
            }
            return isOnline;
        }
    }
}
