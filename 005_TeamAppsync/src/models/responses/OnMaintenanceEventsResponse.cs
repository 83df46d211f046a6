/*
 * Holds the maintenance delivered by an OnMaintenanceEvents message.
 */
namespace GarmeDor.models.responses
{
    public class OnMaintenanceEventsResponse
    {
        public RmpMaintenance OnMaintenanceEvents { get; set; }
    }
}
