/*
 * Runs the firmware-update popups end to end against simulated devices and checks that each
 * appears or stays hidden. Each test first points the streaming-assets path at the repository's
 * shipped assets, so the firmware versions the code compares against are the shipped ones. Each
 * test creates its Unity objects inactive, attaches and wires components, activates them, and then
 * runs player-loop frames until the popup reacts. The two USB tests start the device services on
 * free ports and stop them in finally, while the coil test swaps in a fresh prefs object and
 * restores the old one. The Devices collection runs these tests one at a time alongside the other
 * tests that share the static StudioRuntimeUnity state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.Popups;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using DeviceSimulators;
using EntityTypes.Enums;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Tests.Devices;
using Studio2.Tests.Telemetry;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("Devices")]
    public class FirmwarePopupsTests
    {
        /// <summary>
        /// Finds the repository's StreamingAssets folder by climbing five directories up from the
        /// test binaries and sets the variable named by Application.StreamingAssetsPathVariable
        /// process-wide; nothing resets it, so later tests in the process see the same path.
        /// </summary>
        private static void UseShippedStreamingAssets()
        {
            string repoStreamingAssets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../003_Studio2/StreamingAssets"));
            Environment.SetEnvironmentVariable(Application.StreamingAssetsPathVariable, repoStreamingAssets);
        }

        /// <summary>
        /// Each poll advances one simulated frame of 0.02 s before it checks the condition, so
        /// popups and panels that change only during frame updates get a chance to react between
        /// checks.
        /// </summary>
        private static async Task RunFramesUntil(Func<bool> condition)
        {
            await SimulatedDesk.WaitUntil(() =>
            {
                UnityPlayerLoop.RunFrame(0.02f);
                return condition();
            });
        }

        // G3: a suit on USB whose hub firmware is older than the shipped one brings up the notification; its action opens
        // the device manager on the Firmware tab, and the update leaves the suit on the shipped version.
        [Fact]
        public async Task OutdatedSuitOnUsbIsOfferedTheShippedFirmwareAndTheUpdateInstallsIt()
        {
            UseShippedStreamingAssets();
            using var backend = new TelemetryBackend();
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            // The null-coalescing assignment keeps any prefs object an earlier test left loaded
            // and creates one only when none exists.
            StudioRuntimeUnity.playerPrefs ??= new StudioPlayerPrefs();
            var shortcuts = new GameObject("Shortcuts").AddComponent<ShortcutsManager>();
            // The objects start inactive so components can be added and private fields injected
            // before activation runs their Unity start-up callbacks.
            GameObject managerObject = UnityHost.NewInactive("DeviceManager");
            GameObject popupObject = UnityHost.NewInactive("FirmwareUpdateNotification");
            GameObject errorObject = UnityHost.NewInactive("ErrorPopup");
            try
            {
                var firmwarePanel = DeviceManagerTests.HostPanel<DeviceManagerFirmwarePanel>("DeviceManagerFirmwarePanel");
                var deviceManager = managerObject.AddComponent<DeviceManagerFloatingPanel>();
                // Injects the panel map that the scene would normally serialize; the Firmware
                // entry is the same instance the test later inspects, so the assertions read the
                // panel the manager actually opens.
                UnityHost.SetField(deviceManager, "_panels", new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel>
                {
                    [DevicePropertiesPanelView.Info] = DeviceManagerTests.HostPanel<DeviceManagerInfoPanel>("DeviceManagerInfoPanel"),
                    [DevicePropertiesPanelView.Wifi] = DeviceManagerTests.HostPanel<DeviceManagerWifiPanel>("DeviceManagerWifiPanel"),
                    [DevicePropertiesPanelView.Firmware] = firmwarePanel
                });
                // Activated only after _panels is set, so the manager's start-up sees all three
                // panels.
                managerObject.SetActive(true);
                var popup = popupObject.AddComponent<FirmwareUpdateNotificationPanel>();
                popupObject.SetActive(true);
                var errorPopup = errorObject.AddComponent<ErrorPopupPanel>();
                errorObject.SetActive(true);

                // The specification describes a single suit connected over USB; the rack is
                // disposed when the try block ends, before the finally block stops the services.
                using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS45@usb", receiver, remoteApi);
                // Polls the USB manager until a device that has finished initializing appears,
                // rather than taking the first connected device.
                IUSBDevice usbSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.USBManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                DeviceManagerTests.HostIcons(usbSuit);
                // The notification shows during a frame update, not when the device connects, so
                // frames are run until it is visible.
                await RunFramesUntil(() => popup.IsVisible);

                Assert.True(popup.IsUSBDevice);
                // The expected version text comes from the shipped streaming assets, so changing
                // the shipped hub firmware also changes this value and the version checks after
                // the update.
                Assert.Equal("New hub firmware: v2.2.0", popup.NewHubVersionText);
                // For a USB suit only the hub version line is offered; the sensor version line
                // stays hidden.
                Assert.False(popup.ShowNewSensorVersionText);

                // The popup's action hides the popup and opens the device manager on its Firmware
                // tab, which the next four assertions check.
                popup.OpenFirmwareUpdatePanel();

                Assert.False(popup.IsVisible);
                Assert.True(deviceManager.IsVisible);
                Assert.True(deviceManager.IsFirmwarePanelActive);
                Assert.True(firmwarePanel.NewHubFirmwareAvailable);

                // The status is compared as an int through FirmwareInfoStatusInt; before the
                // upgrade the panel must be in the InstallFirmware state.
                Assert.Equal((int)DeviceFirmwareStatus.InstallFirmware, firmwarePanel.FirmwareInfoStatusInt);
                firmwarePanel.UpgradeFirmware();

                SimulatedDevice simulated = rack.Devices.Single();
                // The wait ends either when the status leaves InstallFirmware or when the error
                // popup shows, so a failed update stops the polling at once; the next assertion
                // then rules out the error.
                await RunFramesUntil(() => firmwarePanel.FirmwareInfoStatusInt != (int)DeviceFirmwareStatus.InstallFirmware || errorPopup.IsVisible);
                Assert.False(errorPopup.IsVisible);
                Assert.Equal((int)DeviceFirmwareStatus.UpdateCompleted, firmwarePanel.FirmwareInfoStatusInt);
                // Checks both sides of the update: the hub firmware stored on the simulated device
                // and the version the USB device object reports, both 2.2.0, after which no newer
                // firmware is offered.
                Assert.Equal(SimulatedDeviceRack.Version(2, 2, 0), simulated.HubFirmware);
                Assert.Equal(new FirmwareVersion(2, 2, 0), usbSuit.GetHubFirmwareVersion());
                Assert.False(usbSuit.HasNewFirmware());
                // The telemetry event reaches the backend asynchronously, so the test waits for it
                // before reading its result property.
                TelemetryBackend.WaitUntil(() => backend.Events.Any(e => (string)e["event_name"] == "upgradefirmware_operation"));
                Assert.Equal("success", (string)backend.Single("upgradefirmware_operation")["event_properties"]["result"]);
            }
            finally
            {
                // Destroying every created object and stopping the services lets the next test
                // build its own scene and start the services on new ports.
                UnityEngine.Object.DestroyImmediate(popupObject);
                UnityEngine.Object.DestroyImmediate(errorObject);
                UnityEngine.Object.DestroyImmediate(managerObject);
                UnityEngine.Object.DestroyImmediate(shortcuts.gameObject);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G3: the notification dismissed for a suit on USB is not brought up again when the same suit is plugged back in.
        [Fact]
        public async Task DismissedNotificationIsNotShownAgainWhenTheSuitIsPluggedBackIn()
        {
            UseShippedStreamingAssets();
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            var shortcuts = new GameObject("Shortcuts").AddComponent<ShortcutsManager>();
            GameObject popupObject = UnityHost.NewInactive("FirmwareUpdateNotification");
            try
            {
                var popup = popupObject.AddComponent<FirmwareUpdateNotificationPanel>();
                popupObject.SetActive(true);
                // This suit's hub firmware is older than the shipped one, as the HasNewFirmware
                // assertion below confirms, so the popup shows on the first connection.
                using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS49@usb", receiver, remoteApi);
                IUSBDevice first = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.USBManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                DeviceManagerTests.HostIcons(first);
                await RunFramesUntil(() => popup.IsVisible);
                // Closing the popup is the dismissal whose memory the rest of the test checks.
                popup.CloseFloatingPanel();

                SimulatedDevice simulated = rack.Devices.Single();
                // Waiting until the combined USB and Wi-Fi device list is empty makes sure the
                // runtime has dropped the first connection before the same simulated device is
                // added back.
                rack.Remove(simulated);
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.UsbAndWifiDevices.Count == 0);
                rack.Add(simulated, true, false);
                IUSBDevice second = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.USBManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                // There is no condition to wait for here, so the test runs a fixed ten frames (0.2
                // s of simulated time) and relies on any popup appearing within them.
                for (int i = 0; i < 10; i++)
                {
                    UnityPlayerLoop.RunFrame(0.02f);
                }

                // NotSame shows that the runtime built a new device object, so the dismissal is
                // not remembered on the old object, and HasNewFirmware shows an update is still
                // offered; the hidden popup therefore comes from the dismissal alone.
                Assert.NotSame(first, second);
                Assert.True(second.HasNewFirmware());
                Assert.False(popup.IsVisible);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(popupObject);
                UnityEngine.Object.DestroyImmediate(shortcuts.gameObject);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G3: a Coil Pro going live brings up the potential-update popup once the shipped coil firmware is newer than the
        // latest the user has been told of; the first coil ever detected gets the onboarding instead, and once told of
        // the shipped version the popup stays away.
        [Fact]
        public void CoilProGoingLiveShowsThePotentialUpdateOnlyWhenTheShippedFirmwareIsNewerThanTheKnownOne()
        {
            UseShippedStreamingAssets();
            // playerPrefs is static and shared by other tests, so the previous object is kept here
            // and put back in finally.
            StudioPlayerPrefs previousPrefs = StudioRuntimeUnity.playerPrefs;
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            GameObject popupObject = UnityHost.NewInactive("CoilProPotentialFirmwareUpdate");
            var icons = new GameObject("StudioIconManager").AddComponent<StudioIconManager>();
            try
            {
                var popup = popupObject.AddComponent<CoilProPotentialFirmwareUpdatePanel>();
                popupObject.SetActive(true);
                StudioIconManager.Config.SceneEntryTypes[SceneElementType.CoilPro] = null;
                StudioIconManager.Config.deviceIcons.inputDeviceIconsSmall[InputDevices.CoilPro] = null;
                var coil = new UICoilDevice("Coil Pro", Guid.NewGuid());
                coil.SetIsLive(true);
                var checker = new SceneDeviceChecker(new StudioMixPanelTrackingManagerDummy());
                StudioUIManager.uiContextManager.SetIsInClipIsolationMode(false);   // live, not a clip another test left active

                // With fresh prefs this is the first coil ever detected, so the call records the
                // detection and takes the onboarding path instead of showing the popup.
                checker.OnCoilProConnectionStateChanged(coil);

                Assert.True(StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro);
                Assert.False(popup.IsVisible);

                // Registering 1.0.0 as the latest known version makes the shipped coil firmware
                // (v1.1.0, per the expected text) newer, so the next connection change shows the
                // popup.
                StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.RegisterLatestKnownFirmware(new FirmwareVersion(1, 0, 0));
                checker.OnCoilProConnectionStateChanged(coil);

                Assert.True(popup.IsVisible);
                Assert.Equal("Latest firmware: v1.1.0", popup.LatestFirmwareVersionText);
                // Showing the popup registers the shipped version as known, so 1.1.0 no longer
                // counts as new firmware.
                Assert.False(StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.HasNewFirmware(new FirmwareVersion(1, 1, 0)));

                popup.CloseFloatingPanel();
                // The known version now equals the shipped one, so going live again leaves the
                // closed popup hidden.
                checker.OnCoilProConnectionStateChanged(coil);

                Assert.False(popup.IsVisible);
            }
            finally
            {
                StudioRuntimeUnity.playerPrefs = previousPrefs;
                UnityEngine.Object.DestroyImmediate(popupObject);
                UnityEngine.Object.DestroyImmediate(icons.gameObject);
            }
        }
    }
}
