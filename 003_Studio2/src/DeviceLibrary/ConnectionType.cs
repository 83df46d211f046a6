/*
 * How a device is attached; each description attribute holds display text.
 */
using System.ComponentModel;

namespace DeviceLibrary
{
    public enum ConnectionType
    {
        [Description("USB")] USB = 0,
        [Description("Wi-Fi")] WiFi = 1,
    }
}
