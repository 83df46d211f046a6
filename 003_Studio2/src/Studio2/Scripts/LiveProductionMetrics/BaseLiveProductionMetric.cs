using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor.models.inputs;
using Newtonsoft.Json;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>
    /// A live production metric: an event measured while the studio runs and posted once to Mixpanel, marked as a live
    /// production metric, with the properties the factory gave it and the event's version.
    /// </summary>
    public abstract class BaseLiveProductionMetric
    {
        private readonly Dictionary<string, object> _baseProperties;

        protected BaseLiveProductionMetric(Dictionary<string, object> baseProperties)
        {
            _baseProperties = baseProperties ?? new Dictionary<string, object>();
        }

        /// <summary>A new dictionary holding the base properties, for the metric to add its own to.</summary>
        protected Dictionary<string, object> GetBaseProperties()
        {
            return new Dictionary<string, object>(_baseProperties);
        }

        protected Task PostEvent(string eventName, int eventVersion, Dictionary<string, object> properties)
        {
            properties["event_version"] = eventVersion;
            return StudioRuntimeUnity.mixpanelEventPublisher.SendMixPanelEvent(new RmpMixpanelInput
            {
                event_name = eventName,
                is_lpm = true,
                distinct_id = StudioRuntimeUnity.GetMixpanelDistinctId(),
                event_properties = JsonConvert.SerializeObject(properties)
            });
        }
    }
}
