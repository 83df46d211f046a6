/*
 * Holds the incident delivered by an OnIncidentEvents message.
 */
namespace GarmeDor.models.responses
{
    public class OnIncidentEventsResponse
    {
        public RmpIncident OnIncidentEvents { get; set; }
    }
}
