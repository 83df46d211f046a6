/*
 * Holds the ListMaintenances result: the list of maintenances returned.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses
{
    public class ListMaintenancesResponse
    {
        public List<RmpMaintenance> ListMaintenances { get; set; }
    }
}
