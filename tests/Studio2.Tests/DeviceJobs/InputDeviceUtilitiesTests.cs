/*
 * Renames a suit that is connected over both Wi-Fi and USB through its USB device, and checks that
 * the matching Wi-Fi device reports the new display name, its connection message and its firmware
 * status. The test reports a firmware update as available but refuses to upgrade over Wi-Fi, and
 * it gives the reason.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceSimulators;
using Studio2.Scripts.Utilities;
using Studio2.Tests.Devices;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("Devices")]
    public class InputDeviceUtilitiesTests
    {
        [Fact]
        public async Task RenamingASuitOnUsbRenamesItsWifiConnectionAndTheDeviceHelpersReadIt()
        {
            // This is the same shipped-assets setup as the firmware popup tests; it sets the
            // variable process-wide.
            string repoStreamingAssets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../003_Studio2/StreamingAssets"));
            Environment.SetEnvironmentVariable(Application.StreamingAssetsPathVariable, repoStreamingAssets);
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS40@wifi+usb", receiver, remoteApi);
            try
            {
                // One suit on both links appears as two device entries, so the test waits until
                // both have initialized.
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.UsbAndWifiDevices.Count(d => d.HasInitialized) == 2);
                IUSBDevice usbSuit = StudioRuntimeUnity.USBManager.ConnectedDevices.Single();

                // The rename is awaited so the Wi-Fi side has been renamed before it is read.
                await usbSuit.RenameDevice("Alice", new StudioMixPanelTrackingManagerDummy());

                Assert.True(usbSuit.TryGetMatchingDevice(out IWiFiDevice wifiSuit));
                Assert.Equal("Alice (SS40)", wifiSuit.GetDisplayName());
                Assert.Equal("Smartsuit Pro connected via Wi-Fi", wifiSuit.GetDeviceConnectionChangedMessage(true));
                // The USB side offers newer hub firmware, and the Wi-Fi side reports it as the
                // HUB_UPDATE_AVAILABLE status.
                Assert.True(usbSuit.HasNewFirmware());
                Assert.Equal(DeviceStatus.HUB_UPDATE_AVAILABLE, wifiSuit.GetStatus());
                Assert.Equal("Firmware update available", wifiSuit.GetStatusMessage());
                // Upgrading is refused over Wi-Fi, and the out reason tells the user to connect
                // over USB.
                Assert.False(wifiSuit.CanUpgradeFirmware(out string reason));
                Assert.Equal("Connect the device via USB to update its firmware", reason);
            }
            finally
            {
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }
    }
}
