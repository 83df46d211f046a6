using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace StudioRuntimes.Managers
{
    /// <summary>
    /// Knows whether the backend can be reached: a probe that gets any HTTP answer counts as online, a failed
    /// connection as offline. Changes are announced; checks run on request or every interval while monitoring.
    /// </summary>
    public class InternetConnectivityManager : IInternetConnectivityManager, IDisposable
    {
        public event EventHandler<bool> onInternetConnectivityChanged;

        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly Uri _probeUri;
        private Timer _timer;

        public bool hasInternetConnectivity { get; private set; }

        public InternetConnectivityManager(Uri probeUri)
        {
            _probeUri = probeUri;
        }

        public async Task<bool> CheckConnectivity()
        {
            bool isOnline;
            try
            {
                using var response = await _httpClient.GetAsync(_probeUri);
                isOnline = true;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                isOnline = false;
            }

            if (isOnline != hasInternetConnectivity)
            {
                hasInternetConnectivity = isOnline;
                onInternetConnectivityChanged?.Invoke(this, isOnline);
            }
            return isOnline;
        }

        public void StartMonitoring(TimeSpan interval)
        {
            _timer?.Dispose();
            _timer = new Timer(_ => _ = CheckConnectivity(), null, TimeSpan.Zero, interval);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _httpClient.Dispose();
        }
    }
}
