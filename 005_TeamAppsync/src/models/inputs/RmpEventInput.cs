using System;

namespace GarmeDor.models.inputs
{
    public class RmpEventInput
    {
        public string event_name;
        /// <summary>The event's properties as a JSON object text.</summary>
        public string event_properties;
        /// <summary>
        /// DateTime carries a Kind; local and UTC times serialize differently.
        /// </summary>
        public DateTime time;
    }
}
