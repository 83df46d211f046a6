/*
 * Counts how often internet connectivity is reported as lost between Initiate and
 * FinishInternetConnectivityEvent, then posts that count as a single event. The nested container
 * subscribes to the connectivity manager's change event on Start, increments a counter on each
 * no-connection report, and unsubscribes on Stop.
 */
using System.Collections.Generic;
using StudioRuntimes;
using StudioRuntimes.Managers;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class InternetConnectivityMetric : BaseLiveProductionMetric
    {
        static readonly string s_eventName = "internetconnectivity_drops";
        static readonly int s_eventVersion = 0;

        InternetConnectivityEventContainer _internetConnectivityEventContainer;

        public InternetConnectivityMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        public void Initiate(IInternetConnectivityManager internetConnectivityManager)
        {
            _internetConnectivityEventContainer = new InternetConnectivityEventContainer()
            {
                InternetConnectivityManager = internetConnectivityManager
            };

            _internetConnectivityEventContainer.Start();
        }

        /// <summary>
        /// Requires Initiate first. Listening stops before the count is read so it can no longer
        /// change, and the container is cleared so a new Initiate starts from zero.
        /// </summary>
        public Task FinishInternetConnectivityEvent()
        {
            _internetConnectivityEventContainer.Stop();

            var properties = GetBaseProperties();
            // Dictionary.Add throws if the base properties already hold this key.
            properties.Add("amount", _internetConnectivityEventContainer.noTimesConnectionLost);

            _internetConnectivityEventContainer = null;

            return PostEvent(s_eventName, s_eventVersion, properties);
        }

        class InternetConnectivityEventContainer
        {
            public IInternetConnectivityManager InternetConnectivityManager;
            public int noTimesConnectionLost { get; private set; }

            public void Start()
            {
                InternetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            }

            private void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool hasConnection)
            {
                // Only drops are counted and reconnections are ignored, so the sequence lost,
                // restored, lost gives 2.
                if(!hasConnection)
                { //No internetconnection - note that we lost connection
                    noTimesConnectionLost++;
                }
            }

            public void Stop()
            {
                InternetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;
            }
        }
    }
}
