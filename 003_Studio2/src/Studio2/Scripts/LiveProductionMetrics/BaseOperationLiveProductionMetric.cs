/*
 * Adds outcome posting to the base metric. PostSuccess, PostFailure and PostCancelled each tag the
 * event with a result string and hand it to PostOutcome, which merges base and event properties
 * before the base PostEvent sends it. Failure and cancellation copy the caller's dictionary before
 * adding their keys, so the caller's dictionary is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>
    /// A metric of one operation, posted as its outcome: succeeded, failed (with the exception) or cancelled (with the reason).
    /// </summary>
    public abstract class BaseOperationLiveProductionMetric : BaseLiveProductionMetric
    {
        public enum OperationCancelledReason
        {
            UserClosedScene,
            UserClosedApplication,
            UserCancelledOperation
        }

        protected BaseOperationLiveProductionMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        protected Task PostSuccess(string eventName, int eventVersion, Dictionary<string, object> eventProperties)
        {
            return PostOutcome(eventName, eventVersion, "success", eventProperties);
        }

        protected Task PostFailure(string eventName, int eventVersion, Exception exception, Dictionary<string, object> eventProperties)
        {
            // exception_type and exception_message are null when no exception is given.
            var properties = new Dictionary<string, object>(eventProperties)
            {
                ["exception_type"] = exception?.GetType().Name,
                ["exception_message"] = exception?.Message
            };
            return PostOutcome(eventName, eventVersion, "failure", properties);
        }

        protected Task PostCancelled(string eventName, int eventVersion, OperationCancelledReason reason, Dictionary<string, object> eventProperties)
        {
            // The reason is sent in lowercase, so UserClosedApplication becomes
            // "userclosedapplication".
            var properties = new Dictionary<string, object>(eventProperties)
            {
                ["cancelled_reason"] = reason.ToString().ToLowerInvariant()
            };
            return PostOutcome(eventName, eventVersion, "cancelled", properties);
        }

        private Task PostOutcome(string eventName, int eventVersion, string result, Dictionary<string, object> eventProperties)
        {
            // Key precedence, lowest to highest: base properties, then event properties
            // overwriting keys of the same name, then result, then event_version, which PostEvent
            // adds.
            var properties = GetBaseProperties();
            foreach (var property in eventProperties)
                properties[property.Key] = property.Value;
            properties["result"] = result;
            return PostEvent(eventName, eventVersion, properties);
        }
    }
}
