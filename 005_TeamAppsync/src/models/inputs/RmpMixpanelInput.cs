namespace GarmeDor.models.inputs
{
    public class RmpMixpanelInput
    {
        public string distinct_id;
        public string client_id;
        public string event_name;
        /// <summary>The event's properties as a JSON object text.</summary>
        public string event_properties;
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        public bool is_lpm;
    }
}
