/*
 * Holds the boolean result the TrackEvents operation returns.
 */
namespace GarmeDor.models.responses
{
    public class TrackEventsResponse
    {
        public bool TrackEvents { get; set; }
    }
}
