using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using EntityTypes.LiveInputFrames;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// What is known about one sensor of a device: its name from the product and sensor type, and the identity and
    /// calibration the device reported for it (when the device is at hand).
    /// </summary>
    public class SensorData
    {
        public string SensorName { get; }
        public string SensorId { get; }
        public bool HasCalibrationValues { get; }
        public bool MissingCalibration => !HasCalibrationValues;
        public bool HasEMF { get; }
        public bool HasMagnetometer { get; }

        public SensorData(InputDevices inputDevice, IMCUSensorData sensor, IDevice device)
        {
            SensorName = DeviceLibraryHelper.GetSensorDisplayName(inputDevice, sensor.GetSensorType());
            ComSensorInfo info = null;
            if (device != null && device.TryGetSensorData(out ComSensorData sensorData))
            {
                info = sensorData.GetSensor(sensor.GetSensorType());
            }

            SensorId = info?.SensorId;
            HasCalibrationValues = info?.HasCalibrationValues ?? false;
            HasEMF = info?.HasEMF ?? false;
            HasMagnetometer = info?.HasMagnetometer ?? false;
        }

        public SensorState GetSensorState(IMCUSensorData data)
        {
            return data?.GetSensorStatus() switch
            {
                0 => SensorState.DataStreaming,
                1 => SensorState.InitFailedSoftware,
                2 => SensorState.InitFailedHardware,
                _ => SensorState.SensorStateUnknown
            };
        }
    }
}
