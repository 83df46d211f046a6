/*
 * Exercises device commands end to end against simulated hardware on a SimulatedDesk. It covers
 * Wi-Fi frames, renaming and boost mode, IP blacklisting, removal of a silent device, USB hub
 * firmware updates from a folder, sensors sent to the bootloader, and phone-app pairing. Each test
 * owns its desk through a using declaration and connects or plugs in a simulated device. It sends
 * commands through the managed interface and checks the result on the simulated side, the managed
 * side, or both.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using DeviceLibrary.WiFi;
using DeviceSimulators;
using Entities.Abstractions.Remote;
using Xunit;

namespace Studio2.Tests.Devices
{
    [Collection("Devices")]
    public class DeviceCommandsTests
    {
        [Fact]
        public async Task WifiDeviceFramesReachTheManagerAndARenameIsSeenBack()
        {
            using var desk = new SimulatedDesk();
            int frames = 0;
            // Only frames from SS10 that carry 19 rotations are counted. Interlocked keeps the
            // count exact if the event is raised on another thread.
            desk.Wifi.onFrameReceived += (_, frame) =>
            {
                if (frame.Device.DeviceID == "SS10" && frame.Rotations.Length == 19)
                {
                    Interlocked.Increment(ref frames);
                }
            };
            SimulatedDevice simulated = SimulatedDeviceRack.Create("smartsuit", "SS10");

            var suit = await desk.ConnectWifi<IWiFiDevice>(simulated);
            await suit.SetDeviceName("Alice's suit");
            await ((ISmartsuitProDevice)suit).SetBoostModeEnabled(true);

            // The rename is checked on the simulated hardware and on the managed device, so it was
            // both written and read back.
            Assert.Equal("Alice's suit", simulated.CustomName);
            Assert.Equal("Alice's suit", suit.CustomName);
            Assert.True(simulated.BoostMode);
            // Waiting for more than three frames shows the stream keeps arriving after the
            // commands, not just a single packet.
            await SimulatedDesk.WaitUntil(() => frames > 3);
            Assert.Equal(InputDevices.Smartsuit_Pro_II, suit.GetInputDevice(true));
            Assert.Equal(19, suit.SensorWifiData.Sensors.Length);
        }

        [Fact]
        public async Task BlacklistedWifiDeviceIsKeptButNotUpdatedAndASilentOneIsRemoved()
        {
            using var desk = new SimulatedDesk();
            SimulatedDevice simulated = SimulatedDeviceRack.Create("smartsuit", "SS11");
            var suit = await desk.ConnectWifi<ISmartsuitProDevice>(simulated);

            // While its address is blacklisted, the device stays in ConnectedDevices, yet 300 ms
            // later its boost change has still not reached the managed suit.
            desk.Wifi.BlacklistIPAddress(((IWiFiDevice)suit).IPAddress);
            simulated.BoostMode = true;
            await Task.Delay(300);
            Assert.False(suit.IsBoostModeEnabled);
            Assert.Contains((IWiFiDevice)suit, desk.Wifi.ConnectedDevices);

            desk.Wifi.UnBlacklistIPAddress(((IWiFiDevice)suit).IPAddress);
            await SimulatedDesk.WaitUntil(() => suit.IsBoostModeEnabled);
            // Removing the device from the rack silences it; the manager then drops it and its
            // status reads DISCONNECTED.
            desk.Rack.Remove(simulated);
            await SimulatedDesk.WaitUntil(() => desk.Wifi.ConnectedDevices.Count == 0);
            Assert.Equal(DeviceStatus.DISCONNECTED, suit.GetStatus(Path.GetTempPath()));
        }

        [Fact]
        public async Task UsbFirmwareUpdateFromTheFirmwareFolderChangesTheDeviceVersion()
        {
            using var desk = new SimulatedDesk();
            // A unique folder per run keeps firmware files from other runs out of the search.
            string folder = Path.Combine(Path.GetTempPath(), "devices-firmware-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "CoilPro"));
            // A valid image for the simulator: its magic prefix followed by the raw bytes of the
            // packed 1.2.0 version.
            byte[] image = SimulatedDevice.FirmwareMagic.Concat(BitConverter.GetBytes(new FirmwareVersion(1, 2, 0).Value)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "CoilPro", "hub_1.2.0.bin"), image);
            // The 1.1.9 file holds junk, so an update that succeeds with 1.2.0 shows the highest
            // version in the folder is the one used.
            File.WriteAllBytes(Path.Combine(folder, "CoilPro", "hub_1.1.9.bin"), new byte[] { 1, 2, 3 });
            var coil = await desk.PlugUsb<IUSBDevice>(SimulatedDeviceRack.Create("coil", "CP11"));

            Assert.Equal(DeviceStatus.HUB_UPDATE_AVAILABLE, coil.GetStatus(folder));
            await coil.UpdateHubFirmware(folder, CancellationToken.None);

            Assert.Equal(new FirmwareVersion(1, 2, 0), coil.GetHubFirmwareVersion());
            Assert.Equal(DeviceStatus.CONNECTED, coil.GetStatus(folder));

            // A junk 1.3.0 file now outranks 1.2.0, so the next update picks it and the device
            // rejects it with INVALID_ARGUMENT.
            File.WriteAllBytes(Path.Combine(folder, "CoilPro", "hub_1.3.0.bin"), new byte[] { 1, 2, 3 });
            var error = await Assert.ThrowsAsync<USBCommandException>(() => coil.UpdateHubFirmware(folder, CancellationToken.None));
            Assert.Equal(USBErrorCodes.INVALID_ARGUMENT, error.resultCode);
            Assert.Equal("The device rejected the firmware file.", USBErrorCodes.GetErrorInfo(error.resultCode, error.errorCodeType).description);
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task SensorsSentToBootShowAsDeviceErrorAndTheirLogIsWritten()
        {
            using var desk = new SimulatedDesk();
            var glove = await desk.PlugUsb<IUSBDevice>(SimulatedDeviceRack.Create("glove-left", "SG10L"));
            string logFile = Path.Combine(Path.GetTempPath(), $"usb_hub_{Guid.NewGuid()}.log");

            // Sending the sensors to boot is what sets the bootloader error, and the written log
            // records the command.
            await glove.SetSensorsToBoot();
            await glove.WriteDeviceLog(logFile, CancellationToken.None);

            Assert.Equal(DeviceError.SENSORS_STARTED_IN_BOOTLOADER, glove.ErrorType);
            Assert.Contains("command sensors_to_boot", File.ReadAllText(logFile));
            File.Delete(logFile);
        }

        [Fact]
        public async Task PhoneAppPairsWithAKeyAndUserAndCanRefuse()
        {
            using var desk = new SimulatedDesk();
            SimulatedPhoneApp phone = desk.Rack.AddPhone("IP01", "iPhone of Alice");
            var app = await SimulatedDesk.WaitFor(() => desk.Remote.GetDevices().FirstOrDefault());
            bool paired = false;
            bool denied = false;
            app.onDevicePaired += (_, _) => paired = true;
            app.onDevicePairRequestDenied += (_, _) => denied = true;

            // An empty API key fails with ArgumentException; the request with a valid key then
            // pairs the app with user-1.
            await Assert.ThrowsAsync<ArgumentException>(() => desk.Remote.PairDevice(app, "", "user-1"));
            await desk.Remote.PairDevice(app, "api-key", "user-1");
            await SimulatedDesk.WaitUntil(() => paired);
            Assert.True(app.isPaired);
            Assert.Equal("user-1", phone.PairedUserId);

            await app.UnPairDevice();
            // After unpairing, a phone set to refuse raises the denied event and the app stays
            // unpaired.
            phone.AcceptPairing = false;
            await desk.Remote.PairDevice(app, "api-key", "user-1");
            await SimulatedDesk.WaitUntil(() => denied);
            Assert.False(app.isPaired);
        }
    }
}
