/*
 * Holds one sensor's live state as SensorWifiData.Read fills it from the device's JSON, and
 * returns each field through the IMCUSensorData getters.
 */
using EntityTypes.LiveInputFrames;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// One sensor's state from a Wi-Fi device's status frame.
    /// </summary>
    public class WifiSensorData : IMCUSensorData
    {
        public byte sensorType;
        /// <summary>
        /// SensorData.GetSensorState maps 0, 1 and 2 to states, and Read writes 1 for a sensor in
        /// its bootloader.
        /// </summary>
        public byte status;
        public bool magnetometerDisabled;
        public bool emfSaturated;
        public bool gyroscopeSaturated;
        public bool accelerometerSaturated;

        public byte GetSensorType() => sensorType;
        public byte GetSensorStatus() => status;
        public bool GetMagnetometerDisabled() => magnetometerDisabled;
        public bool GetEmfSaturated() => emfSaturated;
        public bool GetGyroscopeSaturated() => gyroscopeSaturated;
        public bool GetAccelerometerSaturated() => accelerometerSaturated;
    }
}
