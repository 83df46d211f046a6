/*
 * Starts the shared device services on free ports and feeds them a rack of simulated devices. It
 * checks that USB and Wi-Fi devices appear together in one list, that the phone app is detected
 * separately, and that unplugging the USB device removes it from both the combined list and the
 * USB manager.
 */
using System.Linq;
using System.Threading.Tasks;
using DeviceLibrary.Interfaces;
using DeviceSimulators;
using Xunit;

namespace Studio2.Tests.Devices
{
    [Collection("Devices")]
    public class DeviceServicesTests
    {
        [Fact]
        public async Task DevicesOnUsbAndWifiAreListedTogetherAndLeaveWhenUnplugged()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            // Three devices are specified, but the phone is handled by the remote API manager, so
            // the combined USB and Wi-Fi list is expected to hold two.
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS30@wifi; coil:CP30@usb; phone:IP30", receiver, remoteApi);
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
            }
        }
    }
}
