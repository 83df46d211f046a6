using System.Linq;
using Newtonsoft.Json.Linq;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// The sensors' live state last streamed by a Wi-Fi device.
    /// </summary>
    public class SensorWifiData
    {
        public WifiSensorData[] Sensors { get; set; }

        /// <summary>
        /// Takes the sensors' live state from the "sensors" list of a state the device reported; a sensor in its
        /// bootloader counts as failed to initialise.
        /// </summary>
        public void Read(JArray sensors)
        {
            Sensors = (sensors ?? new JArray()).Select(s => new WifiSensorData
            {
                sensorType = (byte)s["type"],
                status = (bool)s["bootloader"] ? (byte)1 : (byte)s["status"],
                magnetometerDisabled = (bool)s["magDisabled"],
                emfSaturated = (bool)s["emfSaturated"],
                gyroscopeSaturated = (bool)s["gyroSaturated"],
                accelerometerSaturated = (bool)s["accSaturated"]
            }).ToArray();
        }
    }
}
