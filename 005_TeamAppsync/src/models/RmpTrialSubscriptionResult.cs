/*
 * Carries whether a trial subscription request succeeded, plus an error message.
 */
namespace GarmeDor.models
{
    public class RmpTrialSubscriptionResult
    {
        public bool result { get; set; }
        public string error_message { get; set; }
    }
}
