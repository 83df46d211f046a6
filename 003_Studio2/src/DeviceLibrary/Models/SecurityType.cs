/*
 * Wi-Fi security. Only Open lets Validate accept an empty password, and only Open makes psk empty.
 */
using System.ComponentModel;

namespace DeviceLibrary.Models
{
    public enum SecurityType
    {
        [Description("Open")] Open = 0,
        [Description("WPA")] Wpa = 1,
        [Description("WPA2 Personal")] Wpa2Personal = 2,
        [Description("WPA2 Enterprise")] Wpa2Enterprise = 3,
    }
}
