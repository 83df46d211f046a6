using System.Net;
using System.Net.Sockets;

namespace DeviceLibrary.Helpers
{
    public static class WiFiHelper
    {
        public const int MIN_PORT = 1024;
        public const int MAX_PORT = 65535;

        /// <summary>
        /// True for a dotted-quad IPv4 address (four parts, each 0-255).
        /// </summary>
        public static bool IsValidIp(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress) || ipAddress.Split('.').Length != 4)
            {
                return false;
            }

            return IPAddress.TryParse(ipAddress, out IPAddress address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// True for a port a device may send to: a non-privileged port (1024-65535).
        /// </summary>
        public static bool IsInValidPortRange(int port)
        {
            return port >= MIN_PORT && port <= MAX_PORT;
        }
    }
}
