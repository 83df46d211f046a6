using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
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
        private static T HostPanel<T>(string name) where T : Component
        {
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            GameObject root = UnityHost.NewInactive(name);
            T panel = root.AddComponent<T>();
            GameObject help = UnityHost.NewInactive("HelpLink", root.transform);
            if (panel is DeviceManagerInfoPanel)
            {
                UnityHost.SetField(panel, "_helpLinkContainer", help.AddComponent<HelpLink>());
            }
            help.SetActive(true);
            root.SetActive(true);
            return panel;
        }

        /// <summary>The scene's icon manager with the device's type icons filled.</summary>
        private static void HostIcons(IDevice device)
        {
            GameObject root = UnityHost.NewInactive("StudioIconManager");
            var icons = new StudioIconManagerConfig();
            InputDeviceTypes type = device.GetInputDeviceType();
            icons.deviceIcons.inputDeviceTypeIconsSmall[type] = icons.deviceIcons.inputDeviceTypeIconsLarge[type] = Sprite.Create(null, new Rect(0, 0, 4, 4), Vector2.zero);
            UnityHost.SetField(root.AddComponent<StudioIconManager>(), "config", icons);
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
                await SimulatedDesk.WaitUntil(() => StudioRuntimeUnity.USBManager.ConnectedDevices.Any(d => d.HasInitialized));
                IUSBDevice usbSuit = StudioRuntimeUnity.USBManager.ConnectedDevices.Single();
                HostIcons(usbSuit);
                var panel = HostPanel<DeviceManagerInfoPanel>("DeviceManagerInfoPanel");
                panel.SetSelectedDevice(usbSuit, null);
                Assert.True(panel.CanDeviceNameBeChanged);

                panel.SetDeviceLongName("Bob");

                SimulatedDevice simulated = rack.Devices.Single();
                await SimulatedDesk.WaitUntil(() => simulated.CustomName == "Bob" && !panel.IsSettingDeviceName);
                Assert.Equal("Bob", panel.DeviceLongName);
                Object.DestroyImmediate(panel.gameObject);
            }
            finally
            {
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }
    }
}
