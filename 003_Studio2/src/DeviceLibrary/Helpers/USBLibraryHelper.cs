using System;
using System.Net;

namespace DeviceLibrary.Helpers
{
    /// <summary>
    /// Conversions between the devices' packed IPv4 addresses (first octet in the lowest byte) and dotted text.
    /// </summary>
    public static class USBLibraryHelper
    {
        public static string ParseUIntAsIPAddress(uint address)
        {
            return new IPAddress(BitConverter.GetBytes(address)).ToString();
        }

        public static uint ParseIPAddressAsUInt(string address)
        {
            return BitConverter.ToUInt32(IPAddress.Parse(address).GetAddressBytes(), 0);
        }
    }
}
