/*
 * Sensor health that SensorData.GetSensorState derives from raw status bytes.
 */
namespace DeviceLibrary.WiFi
{
    public enum SensorState
    {
        SensorStateUnknown = 0,
        DataStreaming = 1,
        InitFailedSoftware = 2,
        InitFailedHardware = 3,
    }
}
