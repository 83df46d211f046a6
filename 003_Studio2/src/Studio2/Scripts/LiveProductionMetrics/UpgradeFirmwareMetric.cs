using System.Collections.Generic;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>The time a device's firmware upgrade (hub and/or sensors) takes, and its outcome.</summary>
    public class UpgradeFirmwareMetric : TimedOperationMetric
    {
        public UpgradeFirmwareMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        protected override string eventName => "upgradefirmware_operation";

        protected override int eventVersion => 1;
    }
}
