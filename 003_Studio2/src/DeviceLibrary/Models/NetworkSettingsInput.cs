/*
 * Holds a user's Wi-Fi settings as text and enums, checks them, and converts them into the packed
 * NetworkConfiguration that USBDevice.WriteDeviceNetworkData sends to the device. Call Validate
 * before ToNetworkConfiguration: conversion parses the IP strings with IPAddress.Parse, which
 * throws on malformed or null text instead of reporting which field is wrong.
 */
using System;
using DeviceLibrary.Helpers;

namespace DeviceLibrary.Models
{
    /// <summary>
    /// Network settings the user wants written to a device.
    /// </summary>
    public class NetworkSettingsInput
    {
        public string Ssid { get; }
        public string Password { get; }
        public string ReceiverIp { get; }
        public int ReceiverPort { get; }
        public SecurityType SecurityType { get; }
        public RsiBand RsiBand { get; }
        public DhcpMode DhcpMode { get; }
        public string DeviceIp { get; }
        public string GatewayIp { get; }

        public NetworkSettingsInput(string ssid, string password, string receiverIp, int receiverPort, SecurityType securityType,
            RsiBand rsiBand, DhcpMode dhcpMode, string deviceIp, string gatewayIp)
        {
            Ssid = ssid;
            Password = password;
            ReceiverIp = receiverIp;
            ReceiverPort = receiverPort;
            SecurityType = securityType;
            RsiBand = rsiBand;
            DhcpMode = dhcpMode;
            DeviceIp = deviceIp;
            GatewayIp = gatewayIp;
        }

        /// <summary>
        /// Throws if the settings cannot be written: a network name, a receiver address and port, a password unless the
        /// network is open, and device and gateway addresses when the address is static.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(Ssid))
            {
                throw new ArgumentException("A Wi-Fi network name is required", nameof(Ssid));
            }

            // IsValidIp also rejects null and anything not written as four dotted parts, so a
            // short form such as "10.1" fails.
            if (!WiFiHelper.IsValidIp(ReceiverIp))
            {
                throw new ArgumentException($"Invalid receiver IP address '{ReceiverIp}'", nameof(ReceiverIp));
            }

            // Ports below 1024 fail; for example, 80 throws while 8080 passes.
            if (!WiFiHelper.IsInValidPortRange(ReceiverPort))
            {
                throw new ArgumentException($"Receiver port {ReceiverPort} is out of range", nameof(ReceiverPort));
            }

            // Every type except Open needs a non-empty password, though a password of only spaces
            // still passes.
            if (SecurityType != SecurityType.Open && string.IsNullOrEmpty(Password))
            {
                throw new ArgumentException($"A password is required for {SecurityType} networks", nameof(Password));
            }

            // Device and gateway addresses are checked only in STATIC mode; in AUTO mode they may
            // be anything, even null.
            if (DhcpMode == DhcpMode.STATIC && (!WiFiHelper.IsValidIp(DeviceIp) || !WiFiHelper.IsValidIp(GatewayIp)))
            {
                throw new ArgumentException("A static address needs a valid device and gateway IP address");
            }
        }

        public NetworkConfiguration ToNetworkConfiguration()
        {
            bool isStatic = DhcpMode == DhcpMode.STATIC;
            return new NetworkConfiguration
            {
                ssid = Ssid,
                psk = SecurityType == SecurityType.Open ? "" : Password,
                server_ip = USBLibraryHelper.ParseIPAddressAsUInt(ReceiverIp),
                server_port = ReceiverPort,
                security_type = (byte)SecurityType,
                rsi_band = (byte)RsiBand,
                dhcp_mode = (byte)DhcpMode,
                device_ip = isStatic ? USBLibraryHelper.ParseIPAddressAsUInt(DeviceIp) : 0,
                network_ip_id = isStatic ? USBLibraryHelper.ParseIPAddressAsUInt(GatewayIp) : 0
            };
        }
    }
}
