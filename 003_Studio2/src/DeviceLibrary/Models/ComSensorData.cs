using System.Collections.Generic;
using System.Linq;

namespace DeviceLibrary.Models
{
    /// <summary>
    /// What a device reports about its sensors when asked over its command channel.
    /// </summary>
    public class ComSensorData
    {
        public List<ComSensorInfo> Sensors { get; } = new List<ComSensorInfo>();

        public ComSensorInfo GetSensor(byte sensorType) => Sensors.FirstOrDefault(x => x.SensorType == sensorType);

        /// <summary>
        /// The lowest firmware version among the sensors, optionally counting sensors that are stuck in their bootloader.
        /// </summary>
        public bool TryGetOldestSensorFirmware(out FirmwareVersion firmwareVersion, bool includeSensorsInBootloader)
        {
            var candidates = Sensors.Where(x => includeSensorsInBootloader || !x.InBootloader).ToList();
            firmwareVersion = candidates.Count > 0 ? candidates.Min(x => x.Firmware) : default;
            return candidates.Count > 0;
        }
    }
}
