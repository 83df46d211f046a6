/*
 * Device address mode, stored as a byte in NetworkConfiguration.dhcp_mode.
 */
using System.ComponentModel;

namespace DeviceLibrary.Models
{
    public enum DhcpMode
    {
        [Description("Automatic (DHCP)")] AUTO = 0,
        [Description("Static")] STATIC = 1,
    }
}
