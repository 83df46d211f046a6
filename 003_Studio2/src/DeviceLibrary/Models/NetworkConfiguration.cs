namespace DeviceLibrary.Models
{
    /// <summary>
    /// The network settings stored on a device, as the device reports them (IP addresses packed as uint).
    /// </summary>
    public class NetworkConfiguration
    {
        public string ssid;
        public string psk;
        public uint server_ip;
        public int server_port;
        public byte security_type;
        public byte rsi_band;
        public byte dhcp_mode;
        public uint device_ip;
        public uint network_ip_id;
    }
}
