/*
 * Exposes Wi-Fi sensor records through their IMCUSensorData interface; the array holds the same
 * objects, reference-cast.
 */
using System.Collections.Generic;
using System.Linq;
using EntityTypes.LiveInputFrames;

namespace DeviceLibrary.WiFi
{
    public static class SensorWifiDataExtensions
    {
        public static IMCUSensorData[] ToIMCUSensorData(this IEnumerable<WifiSensorData> sensors)
        {
            return sensors.Cast<IMCUSensorData>().ToArray();
        }
    }
}
