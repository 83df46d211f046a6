/*
 * Holds the boolean result the TrackInMixpanel operation returns.
 */
namespace GarmeDor.models.responses
{
    public class TrackInMixpanelResponse
    {
        public bool TrackInMixpanel { get; set; }
    }
}
