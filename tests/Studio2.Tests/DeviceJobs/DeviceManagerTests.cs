/*
 * Drives device manager panels against simulated suits plugged in over USB. Each test starts
 * device services on free ports, adds a suit to a simulated rack and waits until the runtime's USB
 * manager lists it as initialized. The panel is then hosted by hand. HostPanel and HostIcons are
 * shared with the diagnostics tests: they register a tracking dummy, create the panel with its
 * references set by field name, and supply the icon and colour managers the panels read. Every
 * test stops device services in finally, and the "Devices" collection keeps these tests from
 * overlapping.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Entities.Persistence.Notifications;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using DeviceSimulators;
using Studio2.Scripts.DependencyInjection;
using Studio2.Tests.Devices;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("Devices")]
    public class DeviceManagerTests
    {
        /// <summary>
        /// The tracking dummy is registered before the panel exists. The panel is added to an
        /// inactive root and gets one child, "HelpLink". An info panel gets a help link on that
        /// child, and a Wi-Fi panel gets its four dropdowns there. Any other panel type gets only
        /// the empty child. The root is activated last, after its fields are set.
        /// </summary>
        internal static T HostPanel<T>(string name) where T : Component
        {
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            GameObject root = UnityHost.NewInactive(name);
            T panel = root.AddComponent<T>();
            GameObject help = UnityHost.NewInactive("HelpLink", root.transform);
            if (panel is DeviceManagerInfoPanel)
            {
                UnityHost.SetField(panel, "_helpLinkContainer", help.AddComponent<HelpLink>());
            }
            if (panel is DeviceManagerWifiPanel)
            {
                foreach (string field in new[] { "wifiNetworkDropdown", "receiverIpDropdown", "securityTypeDropdown", "frequencyBandDropdown" })
                {
                    // All four dropdowns are separate components on the same child object.
                    UnityHost.SetField(panel, field, help.AddComponent<GenericDropdownField>());
                }
            }
            help.SetActive(true);
            root.SetActive(true);
            return panel;
        }

        /// <summary>The scene's icon and colour managers, with the device's type icons filled.</summary>
        internal static void HostIcons(IDevice device)
        {
            GameObject root = UnityHost.NewInactive("StudioIconManager");
            var icons = new StudioIconManagerConfig();
            InputDeviceTypes type = device.GetInputDeviceType();
            // Only the device's own input type gets icons, and the small and large icons share one
            // 4x4 sprite.
            icons.deviceIcons.inputDeviceTypeIconsSmall[type] = icons.deviceIcons.inputDeviceTypeIconsLarge[type] = Sprite.Create(null, new Rect(0, 0, 4, 4), Vector2.zero);
            UnityHost.SetField(root.AddComponent<StudioIconManager>(), "config", icons);
            var theme = new ColorTheme();
            // Besides the icons, the hosted colour manager's theme has a colour only for
            // ColorNotFound.
            theme.studioColors[StudioColorTags.ColorNotFound] = Color.magenta;
            UnityHost.SetField(root.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme });
            root.SetActive(true);
        }

        // G2 Info: the name typed into the Info tab is written to the device.
        [Fact]
        public async Task RenamingFromTheInfoPanelRenamesTheSimulatedSuit()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS41@usb", receiver, remoteApi);
            try
            {
                // The test waits until a device has initialized, and Single then expects exactly
                // one suit on USB.
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.USBManager.ConnectedDevices.Any(d => d.HasInitialized));
                IUSBDevice usbSuit = StudioRuntimeUnity.USBManager.ConnectedDevices.Single();
                HostIcons(usbSuit);
                var panel = HostPanel<DeviceManagerInfoPanel>("DeviceManagerInfoPanel");
                // The first argument is the USB device and the second the Wi-Fi device, so this
                // selects the suit over USB alone.
                panel.SetSelectedDevice(usbSuit, null);
                Assert.True(panel.CanDeviceNameBeChanged);

                panel.SetDeviceLongName("Bob");

                SimulatedDevice simulated = rack.Devices.Single();
                // The rename reaches the device asynchronously. The test waits both for the
                // simulated suit to hold the name and for the panel to finish setting it.
                await SimulatedDesk.WaitUntil(() => simulated.CustomName == "Bob" && !panel.IsSettingDeviceName);
                Assert.Equal("Bob", panel.DeviceLongName);
                Object.DestroyImmediate(panel.gameObject);
            }
            finally
            {
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G2 Wi-Fi: a receiver IP that is no address is refused with its message, a port out of range keeps Apply off.
        [Fact]
        public async Task WifiSettingsWithAnInvalidIpOrPortAreRefused()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS42@usb", receiver, remoteApi);
            try
            {
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.USBManager.ConnectedDevices.Any(d => d.HasInitialized));
                IUSBDevice usbSuit = StudioRuntimeUnity.USBManager.ConnectedDevices.Single();
                HostIcons(usbSuit);
                // Player prefs are kept if an earlier test already set them.
                StudioRuntimeUnity.playerPrefs ??= new StudioPlayerPrefs();
                var panel = HostPanel<DeviceManagerWifiPanel>("DeviceManagerWifiPanel");
                panel.SetSelectedDevice(usbSuit, null);
                panel.SetWifiNetwork("Studio");
                panel.SetWifiPassword("secret12");
                panel.SetReceiverIp("127.0.0.1");
                Assert.True(panel.CanApplyWifiSettings);
                // Clearing the notifications lets the next assertion see only the refusal message.
                NotificationSystem.notifier.Notifications.Clear();

                // "300.1.2" has only three parts and a first part above 255, so it is refused and
                // the previous IP stays selected.
                panel.SetReceiverIp("300.1.2");

                Assert.Equal("127.0.0.1", panel.SelectedReceiverIP);
                Assert.Contains("300.1.2 is not a valid IP address", NotificationSystem.notifier.Notifications.Select(n => n.Message));

                // 70000 is above 65535, the largest port number, so Apply stays off.
                panel.SetReceiverPort("70000");

                Assert.False(panel.CanApplyWifiSettings);
                Object.DestroyImmediate(panel.gameObject);
            }
            finally
            {
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G1: a suit plugged in over USB appears in the devices list with its name.
        [Fact]
        public async Task ASuitPluggedOverUsbAppearsInTheDevicesList()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            GameObject listObject = UnityHost.NewInactive("ConnectedDevices");
            var entryTemplate = new GameObject("DeviceEntry");
            entryTemplate.AddComponent<ConnectedDevicesEntry>();
            try
            {
                // The list spawns its entries under this container from the template.
                GameObject container = UnityHost.NewInactive("Container", listObject.transform);
                container.SetActive(true);
                var list = listObject.AddComponent<ConnectedDevicesManager>();
                UnityHost.SetField(list, "prefabSource", entryTemplate);
                UnityHost.SetField(list, "container", container.transform);
                listObject.SetActive(true);
                Assert.False(list.HasDevices);

                using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS43@usb", receiver, remoteApi);
                // WaitFor returns the first initialized USB device once one appears.
                IUSBDevice usbSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.USBManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                await SimulatedDesk.WaitUntil(() =>
                {
                    // A frame is run on each poll so the list gets to refresh.
                    UnityPlayerLoop.RunFrame(0.02f);
                    return list.HasDevices;
                });

                ConnectedDevicesEntry entry = container.transform.GetChild(0).GetComponent<ConnectedDevicesEntry>();
                // Assert.Same checks that the entry holds the very device object the USB manager
                // reports.
                Assert.Same(usbSuit, entry.value);
                Assert.Contains("SS43", entry.displayName);
            }
            finally
            {
                Object.DestroyImmediate(listObject);
                Object.DestroyImmediate(entryTemplate);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }
    }
}
