/*
 * Wi-Fi device class that CreateDevice picks when the product reports IsSmartglove.
 */
using System.Net;
using DeviceLibrary.Interfaces;

namespace DeviceLibrary.WiFi
{
    public class WiFiSmartgloveDevice : WiFiDevice, ISmartgloveDevice
    {
        public WiFiSmartgloveDevice(string deviceId, IPEndPoint endPoint, MotionEngineListener listener)
            : base(deviceId, endPoint, listener)
        {
        }
    }
}
