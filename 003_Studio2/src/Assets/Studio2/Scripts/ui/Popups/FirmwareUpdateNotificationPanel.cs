/*
 * Watches the runtime's combined USB and Wi-Fi device collection and opens a notice when an
 * initialized device reports newer firmware, offering to pass that device on to the device manager
 * panel. Devices already present at Awake and those added later share one path: uninitialized ones
 * wait for their initialization event, then OnInitializedDeviceAdded filters them on the main
 * thread. At most one device is held in _upgradeableDevice at a time. Opening records the device
 * as prompted and binds the Enter keys, while closing clears the device, the version texts and the
 * shortcut bindings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class FirmwareUpdateNotificationPanel : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Wait of 5000 ms before prompting for a Wi-Fi device, giving a matching USB connection
        /// time to appear and initialize first.
        /// </summary>
        private const int                                       MS_DELAY_TO_CHECK_FOR_MATCHING_USB = 5 * 1000;

        /// <summary>
        /// Nothing here removes entries, so a device ID, once prompted, is skipped for the rest of
        /// this panel's life.
        /// </summary>
        private readonly List<string>                           _wifiDevicesAlreadyPrompted = new List<string>();
        private readonly List<string>                           _usbDevicesAlreadyPrompted = new List<string>();
        /// <summary>
        /// Filled on open and released and cleared on close, so the Enter keys act here only while
        /// the notice is open.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken>        _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        public override FloatingPanelIdentity                   Identity => FloatingPanelIdentity.FIRMWARE_UPDATE_NOTIFICATION_PANEL;

        /// <summary>
        /// Non-null means a prompt is pending, and OnInitializedDeviceAdded then refuses any other
        /// device.
        /// </summary>
        private IDevice                                         _upgradeableDevice;

        public bool                                             IsUSBDevice                                      => _upgradeableDevice != null && JalvorixDeviceHelper.GetConnectionType(_upgradeableDevice) == ConnectionType.USB;

        public bool                                             ShowNewHubVersionText                            => !string.IsNullOrWhiteSpace(NewHubVersionText);

        public bool                                             ShowNewSensorVersionText                         => !string.IsNullOrWhiteSpace(NewSensorVersionText);

        /// <summary>
        /// With no device, the lifted comparison against null gives false.
        /// </summary>
        public bool                                             IsRequiredFirmwareUpdate                         => _upgradeableDevice?.ErrorType == DeviceError.OUTDATED_FIRMWARE;

        public string                                           TitleText                                        => "New firmware available for your " + _upgradeableDevice?.GetDisplayName(true);

        public string                                           NewHubVersionText { get; private set; }

        public string                                           NewSensorVersionText { get; private set; }

        public Sprite                                           DeviceIcon                                       => _upgradeableDevice?.GetInputDeviceTypeIcon(SpriteSizes.LARGE);

        private DeviceManagerFloatingPanel                      _mDeviceManager;
        /// <summary>
        /// Looks up the panel on first use and caches it, trying again on later reads while the
        /// lookup still returns null.
        /// </summary>
        private DeviceManagerFloatingPanel                      _deviceManager
        {
            get
            {
                if (_mDeviceManager == null)
                {
                    _mDeviceManager = Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                }

                return _mDeviceManager;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Existing devices go through the same path as added ones before the events are
            // subscribed.
            foreach (var inputDevice in StudioRuntimeUnity.UsbAndWifiDevices)
            {
                OnDeviceAdded(inputDevice);
            }

            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded += UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved += UsbAndWifiDevices_onItemRemoved;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded -= UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved -= UsbAndWifiDevices_onItemRemoved;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", OpenFirmwareUpdatePanel));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", OpenFirmwareUpdatePanel));

            // The ID is recorded only once the notice has actually opened, not when the device is
            // chosen.
            if (_upgradeableDevice != null && IsUSBDevice)
            {
                _usbDevicesAlreadyPrompted.Add(_upgradeableDevice.DeviceID);
            }
            else
            {
                _wifiDevicesAlreadyPrompted.Add(_upgradeableDevice.DeviceID);
            }

            RaiseOnValueChanged();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            // Clearing the device lets the next qualifying device be prompted.
            _upgradeableDevice = null;

            NewHubVersionText = null;
            NewSensorVersionText = null;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
        }

        private void UsbAndWifiDevices_onItemAdded(object sender, IDevice device)
        {
            OnDeviceAdded(device);
        }

        private void UsbAndWifiDevices_onItemRemoved(object sender, IDevice device)
        {
            // Removing any other device has no effect on this panel.
            if (_upgradeableDevice != device)
            {
                return;
            }

            _upgradeableDevice = null;

            AsyncThread.RunOnMainThread(CloseFloatingPanel);
        }

        private void Device_onDeviceInitialized(object sender, bool successfullyInitialized)
        {
            var device = sender as IDevice;

            if (device == null)
            {
                throw new System.InvalidCastException($"Event sender is not of type {typeof(IDevice)}");
            }

            // Unsubscribing makes the handler run once per device. The success flag is not read,
            // because OnInitializedDeviceAdded checks HasInitialized itself.
            device.onDeviceInitialized -= Device_onDeviceInitialized;

            AsyncThread.RunOnMainThread(() => OnInitializedDeviceAdded(device));
        }

        private void OnDeviceAdded(IDevice device)
        {
            // Such a device comes back through Device_onDeviceInitialized once its event fires.
            if (!device.HasInitialized)
            {
                device.onDeviceInitialized += Device_onDeviceInitialized;

                return;
            }

            AsyncThread.RunOnMainThread(() => OnInitializedDeviceAdded(device));
        }

        private async void OnInitializedDeviceAdded(IDevice device)
        {
            if (_upgradeableDevice != null)
            {
                return;
            }

            if (!device.HasInitialized)
            {
                return;
            }

            // An erroring device passes only when its error is outdated firmware, so a required
            // update still gets a prompt.
            if (device.HasError && device.ErrorType != DeviceError.OUTDATED_FIRMWARE)
            {
                return;
            }

            if (!device.HasNewFirmware())
            {
                return;
            }

            // This list is checked for every device, whereas the Wi-Fi list is checked only for
            // Wi-Fi devices.
            if (_usbDevicesAlreadyPrompted.Contains(device.DeviceID))
            {
                return;
            }

            if (device is IWiFiDevice wifiDevice)
            {
                if (_wifiDevicesAlreadyPrompted.Contains(device.DeviceID))
                {
                    return;
                }

                // While it waits, another device may take the panel or this one may be removed, so
                // both are checked again afterward.
                await Task.Delay(MS_DELAY_TO_CHECK_FOR_MATCHING_USB);

                if (_upgradeableDevice != null || !StudioRuntimeUnity.UsbAndWifiDevices.Contains(device))
                {
                    return;
                }

                // A known but uninitialized USB counterpart drops the Wi-Fi prompt. A Wi-Fi device
                // with no match, or one whose match has initialized, goes on to open.
                if (wifiDevice.TryGetMatchingDevice(out IUSBDevice matchUsb) && !matchUsb.HasInitialized)
                {
                    return;
                }
            }

            SetDeviceAndOpen(device);
        }

        private void SetDeviceAndOpen(IDevice device)
        {
            _upgradeableDevice = device;

            // Each line is set only for a component that has newer firmware. For example, a newer
            // hub with a current sensor fills the hub text, and the sensor text stays null from
            // the last close, so ShowNewSensorVersionText is false.
            if (_upgradeableDevice.HasNewHubFirmware(out FirmwareVersion newHubVersion, out _))
            {
                NewHubVersionText = $"New hub firmware: v{newHubVersion}";
            }

            if (_upgradeableDevice.HasNewSensorFirmware(out FirmwareVersion newSensorVersion, out _))
            {
                NewSensorVersionText = $"New sensor firmware: v{newSensorVersion}";
            }

            OpenFloatingPanel();

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Bound to both Enter shortcuts while open. The device is handed to the device manager
        /// before closing, while the field still holds it.
        /// </summary>
        public void OpenFirmwareUpdatePanel()
        {
            _deviceManager.SetDeviceAndOpen(_upgradeableDevice);

            CloseFloatingPanel();
        }
    }
}
