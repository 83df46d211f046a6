/*
 * Wi-Fi band, stored as a byte in scan results and network settings.
 */
using System.ComponentModel;

namespace DeviceLibrary.Models
{
    public enum RsiBand
    {
        [Description("2.4 GHz")] FullBand24GHz = 0,
        [Description("5 GHz")] FullBand5GHz = 1,
    }
}
