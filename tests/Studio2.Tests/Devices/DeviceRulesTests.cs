/*
 * Checks the rules the device library applies to firmware versions, glove pairs, connection types
 * and network settings, mostly against simulated devices on a SimulatedDesk. Versions are parsed,
 * packed and ordered. Gloves are matched by hand and sensor revision, both as separate USB gloves
 * and as the pair built into a glove-ready suit. Receiver addresses and USB network settings are
 * validated before a write, and the stored configuration is read back from the device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using DeviceSimulators;
using Xunit;

namespace Studio2.Tests.Devices
{
    [Collection("Devices")]
    public class DeviceRulesTests
    {
        [Fact]
        public void FirmwareVersionsCompareByMajorThenMinorThenPatch()
        {
            // The leading v is accepted, and ninth is rebuilt from its packed Value; the ToString
            // check shows all three parts survive the round trip.
            Assert.True(FirmwareVersion.TryParse("v1.10.0", out FirmwareVersion tenth));
            var ninth = new FirmwareVersion(new FirmwareVersion(1, 9, 300).Value);

            // 1.10.0 beats 1.9.300 because minor 10 is compared as a number against 9 before patch
            // is looked at; as text, "1.9" would sort after "1.10".
            Assert.True(tenth > ninth);
            Assert.True(new FirmwareVersion(2, 0, 0) > tenth);
            Assert.Equal("1.9.300", ninth.ToString());
            // A version with only two parts is rejected.
            Assert.False(FirmwareVersion.TryParse("1.2", out _));
        }

        [Fact]
        public async Task GlovesOfTheSameHandOrOfDifferentSensorRevisionsAreAnInvalidPair()
        {
            using var desk = new SimulatedDesk();
            var left = await desk.PlugUsb<ISmartgloveDevice>(SimulatedDeviceRack.Create("glove-left", "SG01L"));
            var right = await desk.PlugUsb<ISmartgloveDevice>(SimulatedDeviceRack.Create("glove-right", "SG01R"));
            var otherLeft = await desk.PlugUsb<ISmartgloveDevice>(SimulatedDeviceRack.Create("glove-left", "SG02L"));
            SimulatedDevice oldRevision = SimulatedDeviceRack.Create("glove-right", "SG03R");
            // Changing the assembly number gives this right glove a sensor revision different from
            // the left gloves.
            oldRevision.ProductionAssemblyNumber = "SG-R2";
            var oldRight = await desk.PlugUsb<ISmartgloveDevice>(oldRevision);

            Assert.False(DeviceLibraryHelper.IsInvalidSmartglovesPair(left, right));
            Assert.True(DeviceLibraryHelper.IsInvalidSmartglovesPair(left, otherLeft));
            Assert.True(DeviceLibraryHelper.IsInvalidSmartglovesPair(left, oldRight));
            // Of the three other gloves plugged in, only the same-revision right glove matches,
            // and that very instance is returned.
            Assert.True(DeviceLibraryHelper.TryGetMatchingSmartglovePair(desk.Usb, left, out ISmartgloveDevice pair));
            Assert.Same(right, pair);
        }

        [Fact]
        public async Task GloveReadySuitReportsItsInvalidIntegratedGlovePair()
        {
            using var desk = new SimulatedDesk();
            SimulatedDevice simulatedSuit = SimulatedDeviceRack.Create("smartsuit-gloveready", "SS01");
            // Only the integrated right glove gets a changed assembly number, which makes the
            // suit's own glove pair invalid.
            simulatedSuit.GloveRight.ProductionAssemblyNumber = "SG-R1";
            var suit = await desk.PlugUsb<ISmartsuitProDevice>(simulatedSuit);

            Assert.True(DeviceLibraryHelper.HasInvalidSmartglovesPair(suit, out ISmartgloveDevice left, out ISmartgloveDevice right));
            // The integrated gloves report the suit's ID with an L or R suffix, and the right
            // glove maps back to the same suit object.
            Assert.Equal("SS01L", left.DeviceID);
            Assert.Equal("SS01R", right.DeviceID);
            Assert.True(DeviceLibraryHelper.TryGetIntegratedSmartsuitPro(desk.Usb, right, out ISmartsuitProDevice parent));
            Assert.Same(suit, parent);
        }

        [Fact]
        public async Task IntegratedGloveIsConnectedTheWayItsSuitIs()
        {
            using var desk = new SimulatedDesk();
            var usbSuit = await desk.PlugUsb<ISmartsuitProDevice>(SimulatedDeviceRack.Create("smartsuit-gloveready", "SS02"));
            var wifiSuit = await desk.ConnectWifi<ISmartsuitProDevice>(SimulatedDeviceRack.Create("smartsuit-gloveready", "SS03"));

            // Each integrated glove takes its suit's connection type: USB for the plugged-in suit,
            // Wi-Fi for the connected one.
            Assert.Equal(ConnectionType.USB, JalvorixDeviceHelper.GetConnectionType(usbSuit.ConnectedGloveLeft));
            Assert.Equal(ConnectionType.WiFi, JalvorixDeviceHelper.GetConnectionType(wifiSuit.ConnectedGloveRight));
            Assert.Equal(InputDevices.SmartsuitProGloveReady, usbSuit.GetInputDevice(true));
            Assert.Equal(InputDeviceTypes.SmartgloveRight, wifiSuit.ConnectedGloveRight.GetInputDeviceType());
            Assert.Throws<ArgumentNullException>(() => JalvorixDeviceHelper.GetConnectionType(null));
        }

        /// <summary>
        /// 256 is outside the 0 to 255 octet range, three octets are too few, port 1023 is below
        /// the accepted range and 65535 is inside it.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.20", 14041, true)]
        [InlineData("192.168.1.256", 14041, false)]
        [InlineData("192.168.1", 14041, false)]
        [InlineData("10.0.0.1", 1023, false)]
        [InlineData("10.0.0.1", 65535, true)]
        public void ReceiverAddressAndPortAreValidated(string ip, int port, bool valid)
        {
            Assert.Equal(valid, WiFiHelper.IsValidIp(ip) && WiFiHelper.IsInValidPortRange(port));
        }

        [Fact]
        public async Task NetworkSettingsAreValidatedBeforeTheyAreWrittenAndReadBackFromTheDevice()
        {
            using var desk = new SimulatedDesk();
            SimulatedDevice simulated = SimulatedDeviceRack.Create("smartsuit", "SS04");
            var suit = await desk.PlugUsb<IUSBDevice>(simulated);

            // Static addressing with an empty gateway and WPA2 with an empty password are both
            // refused before anything reaches the device, which is why its SSID is still empty.
            var staticWithoutGateway = new NetworkSettingsInput("StudioNet", "secret", "192.168.1.20", 14041, SecurityType.Wpa2Personal,
                RsiBand.FullBand5GHz, DhcpMode.STATIC, "192.168.1.128", "");
            var securedWithoutPassword = new NetworkSettingsInput("StudioNet", "", "192.168.1.20", 14041, SecurityType.Wpa2Personal,
                RsiBand.FullBand5GHz, DhcpMode.AUTO, null, null);
            await Assert.ThrowsAsync<ArgumentException>(() => suit.WriteDeviceNetworkData(staticWithoutGateway, CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => suit.WriteDeviceNetworkData(securedWithoutPassword, CancellationToken.None));
            Assert.Equal("", simulated.Ssid);

            await suit.ScanForWifiNetworks(CancellationToken.None);
            // The scanned network is picked by its display text, and its SSID, security type and
            // band feed the write.
            WifiScanData scanned = suit.ScannedWifiNetworks.Find(x => x.ToString() == "StudioNet (5 GHz)");
            await suit.WriteDeviceNetworkData(new NetworkSettingsInput(scanned.GetSSID(), "secret", "192.168.1.20", 14041,
                scanned.GetSecurityType(), scanned.GetChannelBand(), DhcpMode.STATIC, "192.168.1.128", "192.168.1.1"), CancellationToken.None);

            NetworkConfiguration stored = suit.NetworkConfiguration;
            Assert.Equal("StudioNet", stored.ssid);
            // Addresses are stored as unsigned integers and turned back into dotted form for
            // comparison; the gateway is kept in network_ip_id.
            Assert.Equal("192.168.1.20", USBLibraryHelper.ParseUIntAsIPAddress(stored.server_ip));
            Assert.Equal(14041, stored.server_port);
            Assert.Equal(DhcpMode.STATIC, (DhcpMode)stored.dhcp_mode);
            Assert.Equal(RsiBand.FullBand5GHz, (RsiBand)stored.rsi_band);
            Assert.Equal("192.168.1.1", USBLibraryHelper.ParseUIntAsIPAddress(stored.network_ip_id));
        }
    }
}
