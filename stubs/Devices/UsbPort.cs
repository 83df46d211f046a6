// Stand-in for one USB connection to a Jalvorix device: the serial command channel the device library talks over.
using Newtonsoft.Json.Linq;

namespace DeviceSimulators
{
    public class UsbPort
    {
        public string PortId { get; }
        public SimulatedDevice Device { get; }

        public UsbPort(string portId, SimulatedDevice device)
        {
            PortId = portId;
            Device = device;
        }

        /// <summary>
        /// Sends one JSON request to the device and returns its JSON reply.
        /// </summary>
        public string Transfer(string request)
        {
            return Device.HandleCommand(JObject.Parse(request)).ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
