/*
 * Drives the header's device status button. It tracks USB and Wi-Fi devices as well as remote
 * phone devices, keeps three summary flags, and picks the icon dot color from them. Device events
 * may arrive on other threads, so they are queued through AsyncThread.RunOnMainThread before any
 * state or UI work. Each added device is watched for status updates, and once initialized it is
 * tracked, has its firmware recorded for one device kind, and then either opens the devices list
 * on error or raises a persistent Wi-Fi setup notice. Connection toasters go to signed-in users,
 * and changes end in RaiseOnValueChanged so the bound view refreshes.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Remote;
using Entities.Extensions;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using StudioRuntimes.Login;
using StudioRuntimes.Utilities;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Notifications;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.HeaderView
{
    public class HeaderDeviceManagerButton : SerializedPropertyBase
    {
        [SerializeField]
        private Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelHookOnRequest _devicesListHook;

        // cache
        private static DeviceManagerFloatingPanel _mDeviceManager;
        private static Studio2.Scripts.UI.Popups.FirmwareUpdateNotificationPanel _mFirmwareUpdatePopup;

        //Injected
        [StudioInject(StudioInjectionKey.IRemoteApiDeviceManager)]
        private readonly IRemoteApiDeviceManager _remoteApiDeviceManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        /// <summary>
        /// True when the local device collection is non-empty or the remote manager reports a
        /// detected device.
        /// </summary>
        public bool HasConnectedDevices => StudioRuntimeUnity.UsbAndWifiDevices.Count > 0 || _remoteApiDeviceManager.HasDetectedDevices();
        /// <summary>
        /// These three flags are recomputed together by CheckForDevicesStatus and read in priority
        /// order by GetIconDotColor.
        /// </summary>
        public bool HasAnyDeviceError { get; private set; }
        public bool HasAnyDeviceNewFirmware { get; private set; }
        public bool IsAnyDeviceLoading { get; private set; }

        public Color IconDotColor => GetIconDotColor();

        //logger
        private Serilog.ILogger _logger;

        /// <summary>
        /// return null if the device has not been created
        /// </summary>
        private static DeviceManagerFloatingPanel _deviceManager
        {
            get
            {
                // The lookup is retried on each access while it yields null, so the panel can be
                // created after this button.
                if (_mDeviceManager == null)
                {
                    _mDeviceManager = FloatingPanel.Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                }
                return _mDeviceManager;
            }
        }

        private static Studio2.Scripts.UI.Popups.FirmwareUpdateNotificationPanel _firmwareUpdatePopup
        {
            get
            {
                if (_mFirmwareUpdatePopup == null)
                {
                    _mFirmwareUpdatePopup = FloatingPanel.Get<Studio2.Scripts.UI.Popups.FirmwareUpdateNotificationPanel>(FloatingPanelIdentity.FIRMWARE_UPDATE_NOTIFICATION_PANEL);
                }
                return _mFirmwareUpdatePopup;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<HeaderDeviceManagerButton>().WithUnityContext(this);

            // Devices present before this button woke are handled as if just added, so their
            // subscriptions and status flags start out correct; this can also raise a connection
            // toaster for each of them.
            foreach (IDevice connectedDevice in StudioRuntimeUnity.UsbAndWifiDevices)
            {
                OnConnectedDevicesChanged(connectedDevice, true);
            }

            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded += UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved += UsbAndWifiDevices_onItemRemoved;

            _remoteApiDeviceManager.onDeviceConnected += RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected += RemoteApiDeviceManager_onDeviceDisconnected;
        }

        private void OnDestroy()
        {
            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded -= UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved -= UsbAndWifiDevices_onItemRemoved;

            _remoteApiDeviceManager.onDeviceConnected -= RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected -= RemoteApiDeviceManager_onDeviceDisconnected;
        }

        //PUBLIC METHODS ---------------------
        public void ShowDevicesList()
        {
            // Opening is skipped while either panel is showing, so the devices list never opens on
            // top of the device manager or the firmware prompt.
            if (_deviceManager.IsVisible || _firmwareUpdatePopup.IsVisible)
                return;

            _devicesListHook.GrabControl();
        }

        //PRIVATE METHODS --------------
        private void UsbAndWifiDevices_onItemAdded(object sender, IDevice e)
        {
            // The handler only queues work, because OnConnectedDevicesChanged subscribes to device
            // events and touches UI, which has to happen on Unity's main thread.
            AsyncThread.RunOnMainThread(() => OnConnectedDevicesChanged(e, true));
        }

        private void UsbAndWifiDevices_onItemRemoved(object sender, IDevice e)
        {
            AsyncThread.RunOnMainThread(() => OnConnectedDevicesChanged(e, false));
        }

        private void RemoteApiDeviceManager_onDeviceConnected(object sender, DeviceConnectionUpdateArgs e)
        {
            AsyncThread.RunOnMainThread(() => OnConnectedPhoneDevicesChanged(e, true));
        }

        private void RemoteApiDeviceManager_onDeviceDisconnected(object sender, DeviceConnectionUpdateArgs e)
        {
            AsyncThread.RunOnMainThread(() => OnConnectedPhoneDevicesChanged(e, false));
        }

        private void Device_onDevicePaired(object sender, PairEventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void Device_onDeviceStatusUpdate(object sender, System.EventArgs e)
        {
            CheckForDevicesStatus();
        }

        private void Device_onDeviceInitialized(object sender, bool e)
        {
            // The sender has to be an IDevice, since this handler is attached only to devices in
            // OnConnectedDevicesChanged.
            IDevice device = sender as IDevice;

            if (device == null)
                throw new System.InvalidCastException(nameof(device));

            // Unsubscribing at once means initialization is handled one time per subscription; the
            // rest of the work is queued to the main thread.
            device.onDeviceInitialized -= Device_onDeviceInitialized;
            AsyncThread.RunOnMainThread(() => OnAddedDeviceInitialized(device));
        }

        private void OnConnectedDevicesChanged(IDevice device, bool deviceAdded)
        {
            if (deviceAdded)
            {
                // Status updates are followed for as long as the device is connected, and each
                // update recomputes the summary flags.
                device.onDeviceStatusUpdate += Device_onDeviceStatusUpdate;

                if (device.HasInitialized)
                {
                    OnAddedDeviceInitialized(device);
                }
                else
                {
                    device.onDeviceInitialized += Device_onDeviceInitialized;
                }
            }
            else
            {
                device.onDeviceStatusUpdate -= Device_onDeviceStatusUpdate;
                // Removing both handlers also covers a device that left before initializing, whose
                // onDeviceInitialized subscription would still be live.
                device.onDeviceInitialized -= Device_onDeviceInitialized;
            }

            ShowDeviceConnectionChangedToaster(device, deviceAdded);
            CheckForDevicesStatus();
        }

        private void OnConnectedPhoneDevicesChanged(DeviceConnectionUpdateArgs e, bool deviceAdded)
        {
            if (deviceAdded)
            {
                e.Device.onDevicePaired += Device_onDevicePaired;

                // An unpaired phone device opens the devices list; a later pairing event only
                // refreshes the view.
                if (!e.Device.isPaired)
                {

                    ShowDevicesList();
                }
            }
            else
            {
                e.Device.onDevicePaired -= Device_onDevicePaired;
            }

            RaiseOnValueChanged();
        }

        private void OnAddedDeviceInitialized(IDevice device)
        {
            if (!device.HasInitialized)
                throw new System.InvalidOperationException("Should not be called if the device hasn't yet initialized");

            _mixPanelTrackingManager.TrackLiveInputDeviceConnected(device);
            // Only for this device kind is the hub firmware version stored in player preferences
            // as the latest known one.
            if (DeviceLibraryHelper.GetInputDevice(device) == InputDevices.PERCEPTION_NEURON)
                StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.RegisterLatestKnownFirmware(device.GetHubFirmwareVersion());

            // An erroring device opens the list and skips the Wi-Fi prompt. A USB device that can
            // configure networking but has no matching Wi-Fi device gets the persistent setup
            // notice instead.
            if (device.HasError)
            {
                ShowDevicesList();
            }
            else if (device is IUSBDevice usbDevice && usbDevice.CanConfigureNetwork && !usbDevice.TryGetMatchingDevice(out IWiFiDevice _))
            {
                // The Setup action opens the device manager on this device and removes the notice
                // stored under DEVICE_WIFI_SETUP, so the notice does not stay after it is used.
                BaseNotification notification = new BaseNotification($"Device is not yet connected to {ConnectionType.WiFi.GetDescription()}", NotificationType.Warning,
                    "Setup", () =>
                    {
                        _deviceManager.SetDeviceAndOpen(device);
                        NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.DEVICE_WIFI_SETUP);
                    }, true);
                NotificationPanelManager.TryShowPersistentNotification(PersistentNotifications.DEVICE_WIFI_SETUP, notification);
            }
        }

        private void ShowDeviceConnectionChangedToaster(IDevice device, bool deviceAdded)
        {
            if (!_loginAPI.isSignedIn)
                return;

            if (deviceAdded)
            {
                // When the device manager already shows this device, a plain success toaster is
                // enough; otherwise the toaster gets a View action. For example, View on an
                // initialized device opens the manager on it, while View on a device that is still
                // initializing opens the devices list.
                if (_deviceManager.IsVisible && _deviceManager.SelectedDevice.DeviceID == device.DeviceID)
                {
                    NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(true), NotificationType.Success);
                }
                else
                {
                    System.Action selectHandler = device.HasInitialized ? (() => _deviceManager.SetDeviceAndOpen(device)) : ShowDevicesList;

                    NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(true), NotificationType.Success, "View", selectHandler);
                }
            }
            else
            {
                // The Wi-Fi setup notice uses one shared key, so any disconnect removes it,
                // whichever device it was raised for.
                NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.DEVICE_WIFI_SETUP);
                NotificationSystem.Log(device.GetDeviceConnectionChangedMessage(false), NotificationType.Warning);
            }
        }

        private void CheckForDevicesStatus()
        {
            // Each flag scans only the local collection, so remote phone devices never affect the
            // error, firmware or loading state.
            HasAnyDeviceError = StudioRuntimeUnity.UsbAndWifiDevices.Exists(x => x.HasError);
            HasAnyDeviceNewFirmware = StudioRuntimeUnity.UsbAndWifiDevices.Exists(x => x.HasNewFirmware());
            IsAnyDeviceLoading = StudioRuntimeUnity.UsbAndWifiDevices.Exists(x => x.IsInitializing);
            RaiseOnValueChanged();
        }

        private Color GetIconDotColor()
        {
            // Checks run in priority order, so with one device erroring and another initializing,
            // the dot shows the error color.
            if (HasAnyDeviceError)
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusError);

            if (HasAnyDeviceNewFirmware)
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusUpdateAvailable);

            if (IsAnyDeviceLoading)
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusInitializing);

            if (HasConnectedDevices)
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusConnected);

            return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusDisconnected);
        }
    }
}
