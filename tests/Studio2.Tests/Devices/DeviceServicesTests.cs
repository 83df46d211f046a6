using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceSimulators;
using Jalvorix.Configuration;
using Xunit;

namespace Studio2.Tests.Devices
{
    [Collection("Devices")]
    public class DeviceServicesTests
    {
        [Fact]
        public async Task DevicesOnUsbAndWifiAreListedTogetherAndLeaveWhenUnplugged()
        {
            int receiverPort = FreeUdpPort();
            int remotePort = FreeUdpPort();
            string settingsFile = Path.Combine(Path.GetTempPath(), $"devices-settings-{receiverPort}.json");
            File.WriteAllText(settingsFile, $"{{ \"Devices\": {{ \"Receiver\": {{ \"Host\": \"127.0.0.1\", \"Port\": {receiverPort} }}, \"RemoteApi\": {{ \"Port\": {remotePort} }} }} }}");
            SettingsManager.AddFile(settingsFile, false);

            await StudioRuntimeUnity.StartDeviceServices();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS30@wifi; coil:CP30@usb; phone:IP30",
                new IPEndPoint(IPAddress.Loopback, receiverPort), new IPEndPoint(IPAddress.Loopback, remotePort));
            try
            {
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.UsbAndWifiDevices.Count == 2 &&
                                                    StudioRuntimeUnity.RemoteApiDeviceManager.HasDetectedDevices());
                Assert.IsAssignableFrom<IWiFiDevice>(StudioRuntimeUnity.UsbAndWifiDevices.Find(d => d.DeviceID == "SS30"));
                Assert.IsAssignableFrom<IUSBDevice>(StudioRuntimeUnity.UsbAndWifiDevices.Find(d => d.DeviceID == "CP30"));

                rack.Remove(rack.Devices.Single(d => d.DeviceId == "CP30"));
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.UsbAndWifiDevices.Count == 1);
                Assert.Empty(StudioRuntimeUnity.USBManager.ConnectedDevices);
            }
            finally
            {
                await StudioRuntimeUnity.StopDeviceServices();
                File.Delete(settingsFile);
            }
        }

        private static int FreeUdpPort()
        {
            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        }
    }
}
