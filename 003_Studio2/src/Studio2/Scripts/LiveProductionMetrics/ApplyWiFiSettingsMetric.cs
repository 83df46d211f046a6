using System.Collections.Generic;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>The time writing Wi-Fi settings to a device takes, and its outcome.</summary>
    public class ApplyWiFiSettingsMetric : TimedOperationMetric
    {
        public ApplyWiFiSettingsMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        protected override string eventName => "applywifisettings_operation";

        protected override int eventVersion => 1;
    }
}
