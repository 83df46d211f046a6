namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// The sensors' live state last streamed by a Wi-Fi device.
    /// </summary>
    public class SensorWifiData
    {
        public WifiSensorData[] Sensors { get; set; }
    }
}
