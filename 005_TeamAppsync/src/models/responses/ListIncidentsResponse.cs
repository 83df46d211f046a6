/*
 * Holds the ListIncidents result: the list of incidents returned.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses
{
    public class ListIncidentsResponse
    {
        public List<RmpIncident> ListIncidents { get; set; }
    }
}
