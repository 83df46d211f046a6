/*
 * Passes each usage-event input unchanged to the public API's Mixpanel tracking call and returns
 * that call's boolean task.
 */
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.inputs;

namespace StudioRuntimes.Analytics
{
    /// <summary>Publishes usage events to Mixpanel through the backend's public API.</summary>
    public class MixpanelEventPublisher
    {
        private readonly IPublicApi _publicApi;

        public MixpanelEventPublisher(IPublicApi publicApi)
        {
            _publicApi = publicApi;
        }

        /// <summary>
        /// No checks or retries are made here.
        /// </summary>
        public Task<bool> SendMixPanelEvent(RmpMixpanelInput input)
        {
            return _publicApi.TrackInMixpanelIL2CPP(input);
        }
    }
}
