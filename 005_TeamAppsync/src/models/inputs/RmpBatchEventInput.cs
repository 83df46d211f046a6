using System.Collections.Generic;

namespace GarmeDor.models.inputs
{
    /// <summary>
    /// Events sent together to the backend's event tracking.
    /// </summary>
    public class RmpBatchEventInput
    {
        public string client_id;
        /// <summary>
        /// Starts as an empty list, so callers can Add without a null check.
        /// </summary>
        public List<RmpEventInput> events = new List<RmpEventInput>();
    }
}
