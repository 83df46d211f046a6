/*
 * Holds one scan result that cannot change after construction, exposed through getter methods.
 * USBDevice builds these from a scan reply and sorts them by GetRssi, strongest signal first.
 */
namespace DeviceLibrary.Models
{
    /// <summary>
    /// One network found by a device's Wi-Fi scan.
    /// </summary>
    public class WifiScanData
    {
        private readonly string _ssid;
        private readonly SecurityType _securityType;
        private readonly RsiBand _band;
        private readonly int _rssi;

        public WifiScanData(string ssid, SecurityType securityType, RsiBand band, int rssi)
        {
            _ssid = ssid;
            _securityType = securityType;
            _band = band;
            _rssi = rssi;
        }

        public string GetSSID() => _ssid;
        public SecurityType GetSecurityType() => _securityType;
        public RsiBand GetChannelBand() => _band;
        public int GetRssi() => _rssi;

        /// <summary>
        /// Shows 5 GHz only for FullBand5GHz and 2.4 GHz otherwise, for example "Lab (5 GHz)".
        /// </summary>
        public override string ToString() => $"{_ssid} ({(_band == RsiBand.FullBand5GHz ? "5 GHz" : "2.4 GHz")})";
    }
}
