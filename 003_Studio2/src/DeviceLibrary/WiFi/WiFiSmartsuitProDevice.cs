/*
 * Wi-Fi device class that CreateDevice picks when the product reports IsSmartsuitPro.
 */
using System.Net;
using DeviceLibrary.Interfaces;

namespace DeviceLibrary.WiFi
{
    public class WiFiSmartsuitProDevice : WiFiDevice, ISmartsuitProDevice
    {
        public WiFiSmartsuitProDevice(string deviceId, IPEndPoint endPoint, MotionEngineListener listener)
            : base(deviceId, endPoint, listener)
        {
        }
    }
}
