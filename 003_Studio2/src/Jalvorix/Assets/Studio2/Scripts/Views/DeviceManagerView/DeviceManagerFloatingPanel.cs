/*
 * Hosts the device manager floating panel, which shows one selected device and routes it to a set
 * of tab panels keyed by DevicePropertiesPanelView. The selection is held as a USB reference and a
 * WiFi reference that are kept paired through TryGetMatchingDevice, and every change is pushed to
 * all tab panels before RaiseOnValueChanged refreshes the bound UI. Device-collection and device
 * events are marshalled with AsyncThread.RunOnMainThread before any panel state changes. Callers
 * open the panel with SetDeviceAndOpen, because OnPanelOpen throws without a selection. Closing
 * clears the selection and resets every tab panel, and closing is refused while a USB command or
 * firmware update is running.
 */
using System;
using Studio2.Scripts.UI.ColorManagement;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.UI.Popups;
using Assets.Studio2.Scripts.Utilities;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using EntityTypes;
using Entities.Abstractions.Helper;
using Assets.Studio2.Scripts.Managers;
using Logger = Serilog.ILogger;
using Jalvorix.Smartsuit.Studio;
using Studio2.CustomInspector;
using UnityEngine;
using Studio2.Scripts.Views.Notifications;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView
{
	public class DeviceManagerFloatingPanel : FloatingPanelSerializedProperty
	{
		public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.DEVICE_MANAGER;

		[SerializeField]
		private SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel> _panels;

		private FirmwareUpdateNotificationPanel _mNewFirmwarePopup;
		/// <summary>
		/// Resolved from the floating panel registry on first access and cached after that.
		/// </summary>
		private FirmwareUpdateNotificationPanel _newFirmwarePopup
		{
			get
			{
				if (_mNewFirmwarePopup == null)
				{
					_mNewFirmwarePopup = Get<FirmwareUpdateNotificationPanel>(FloatingPanelIdentity.FIRMWARE_UPDATE_NOTIFICATION_PANEL);
				}

				return _mNewFirmwarePopup;
			}
		}

		private IUSBDevice _selectedUSBDevice;
		private IWiFiDevice _selectedWifiDevice;
		private Logger _logger;

		/// <summary>
		/// Prefers the USB device when both a USB and a WiFi device are selected.
		/// </summary>
		public IDevice SelectedDevice => _selectedUSBDevice as IDevice ?? _selectedWifiDevice as IDevice;
		/// <summary>
		/// Only the USB device is consulted; a WiFi-only selection never reports that a reboot is
		/// required.
		/// </summary>
		private bool _deviceRequiresReboot => (_selectedUSBDevice as IDevice)?.RequireReboot ?? false;

		[ReadOnly]
		public DevicePropertiesPanelView deviceManagerPropertiesPanelView;

		protected override void Awake()
		{
			base.Awake();
			_logger = Entities.Abstractions.Helper.Logger.GetLogger<DeviceManagerFloatingPanel>().WithUnityContext(this);

			// Each tab panel reports USB command progress through this handler, so the manager
			// holds one shared command text for all tabs.
			foreach (var panel in _panels.Values)
			{
				panel.onUSBCommandStatusChanged += SetOngoingUSBCommandStatus;
			}

			StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded += UsbAndWifiDevices_onItemAdded;
			StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved += UsbAndWifiDevices_onItemRemoved;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			foreach (var panel in _panels.Values)
			{
				panel.onUSBCommandStatusChanged -= SetOngoingUSBCommandStatus;
			}

			StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded -= UsbAndWifiDevices_onItemAdded;
			StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved -= UsbAndWifiDevices_onItemRemoved;
		}

		protected override void OnPanelOpen()
		{
			// Without a selection the tab panels and bound properties would have nothing to show,
			// so the panel must be opened through SetDeviceAndOpen.
			if (SelectedDevice == null)
			{
				throw new InvalidOperationException($"{nameof(SelectedDevice)} has not been set");
			}

			base.OnPanelOpen();

			NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.DEVICE_WIFI_SETUP);

			StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("close-popup", TryClosePanel);
		}

		protected override void OnPanelClose()
		{
			base.OnPanelClose();

			// Clears the command text first so that IsUSBCommandOngoing and
			// BlockCloseDeviceManager read false for the next device.
			OngoingUSBCommandText = null;

			SetSelectedUsbDevice(null);
			SetSelectedWifiDevice(null);

			foreach (var panel in _panels.Values)
			{
				panel.ResetPanel();
			}

			StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("close-popup", TryClosePanel);
		}

		public void TryClosePanel()
		{
			// Close requests, including the close-popup shortcut and device removal, are ignored
			// while a USB command or firmware update is in progress.
			if (BlockCloseDeviceManager)
			{
				return;
			}

			CloseFloatingPanel();
		}

		public void TryClosePanel(IDevice deviceToClose)
		{
			// Reference comparison, so the close applies only when that exact device object is the
			// one shown.
			if (SelectedDevice != deviceToClose)
			{
				return;
			}

			TryClosePanel();
		}

		private void UsbAndWifiDevices_onItemAdded(object sender, IDevice device)
		{
			// Devices that are not yet initialized are handled later, once, through
			// Device_onDeviceInitialized.
			if (!device.HasInitialized)
			{
				device.onDeviceInitialized += Device_onDeviceInitialized;
				return;
			}

			AsyncThread.RunOnMainThread(() =>
			{
				OnInitializedDeviceAdded(device);
			}, 0, nameof(UsbAndWifiDevices_onItemAdded));
		}

		private void Device_onDeviceInitialized(object sender, bool e)
		{
			var device = sender as IDevice;
			// Unsubscribes itself so that each added device is handled only once after it
			// initializes.
			device.onDeviceInitialized -= Device_onDeviceInitialized;

			AsyncThread.RunOnMainThread(() =>
			{
				OnInitializedDeviceAdded(device);
			}, 0, nameof(Device_onDeviceInitialized));
		}

		private void UsbAndWifiDevices_onItemRemoved(object sender, IDevice device)
		{
			// Drops any pending initialization subscription in case the device is removed before
			// it finishes initializing.
			device.onDeviceInitialized -= Device_onDeviceInitialized;

			AsyncThread.RunOnMainThread(() =>
			{
				OnInitializedDeviceRemoved(device);
			}, 0, nameof(UsbAndWifiDevices_onItemRemoved));
		}

		private void SetOngoingUSBCommandStatus(object sender, string commandText)
		{
			OngoingUSBCommandText = commandText;

			// A blank or null command text marks the command as finished and reenables closing and
			// the tab menu.
			RaiseOnValueChanged();
		}

		private void SelectedDevice_onDeviceStatusUpdate(object sender, EventArgs e)
		{
			AsyncThread.RunOnMainThread(() =>
			{
				// Only switches to the RebootRequired view; the view is not switched back here
				// when the reboot is no longer needed.
				if (_deviceRequiresReboot)
				{
					deviceManagerPropertiesPanelView = DevicePropertiesPanelView.RebootRequired;
				}

				foreach (var panel in _panels.Values)
				{
					panel.RefreshDeviceValues();
				}

				RaiseOnValueChanged();
			}, 0, nameof(SelectedDevice_onDeviceStatusUpdate));
		}

		private void SelectedDevice_onDeviceInitialized(object sender, bool e)
		{
			AsyncThread.RunOnMainThread(() =>
			{
				if (_deviceRequiresReboot)
				{
					deviceManagerPropertiesPanelView = DevicePropertiesPanelView.RebootRequired;
				}

				foreach (var panel in _panels.Values)
				{
					panel.OnDeviceInitialized();
				}

				RaiseOnValueChanged();
			}, 0, nameof(SelectedDevice_onDeviceInitialized));
		}

		public void SetDeviceAndOpen(IDevice deviceToOpen)
		{
			if (deviceToOpen == null)
			{
				throw new ArgumentNullException(nameof(deviceToOpen));
			}

			// An integrated glove is shown through its parent suit, so the manager always opens on
			// the suit.
			if (deviceToOpen is IntegratedSmartgloveDevice gloveDevice)
			{
				deviceToOpen = gloveDevice.ParentSmartsuitPro;
			}

			if (deviceToOpen is IUSBDevice usbDevice)
			{
				SetSelectedUsbDevice(usbDevice);
			}
			else if (deviceToOpen is IWiFiDevice wifiDevice)
			{
				SetSelectedWifiDevice(wifiDevice);
			}

			// The start view is chosen after the selection is set, because InitializeDeviceView
			// reads both the selected device and the Wifi panel's HasValidDevice.
			InitializeDeviceView();

			OpenFloatingPanel();
		}

		private void OnInitializedDeviceAdded(IDevice device)
		{
			// A device that comes back with the same DeviceID as the current selection replaces
			// the old object, so the open panel follows a reconnected device.
			if (SelectedDevice?.DeviceID != device.DeviceID)
			{
				return;
			}

			if (device is IUSBDevice usbDevice)
			{
				SetSelectedUsbDevice(usbDevice);
			}

			if (device is IWiFiDevice wifiDevice)
			{
				SetSelectedWifiDevice(wifiDevice);
			}
		}

		private void OnInitializedDeviceRemoved(IDevice device)
		{
			if (_selectedUSBDevice == device)
			{
				SetSelectedUsbDevice(null);
			}

			if (_selectedWifiDevice == device)
			{
				SetSelectedWifiDevice(null);
			}

			if (SelectedDevice == null)
			{
				// Closes only when neither connection remains, and even then TryClosePanel can
				// refuse while a command or update is running.
				TryClosePanel();
			}
		}

		private void SetSelectedUsbDevice(IUSBDevice usbDevice)
		{
			// Besides skipping repeat work, this early return ends the mutual recursion with
			// SetSelectedWifiDevice. Example: selecting USB device U stores U, then selects its
			// WiFi match W, whose own match lookup calls back with U and returns here.
			if (_selectedUSBDevice == usbDevice)
			{
				return;
			}

			if (_selectedUSBDevice != null)
			{
				// Detaches from the previous device so that its status events stop refreshing this
				// panel.
				_selectedUSBDevice.onDeviceStatusUpdate -= SelectedDevice_onDeviceStatusUpdate;
				_selectedUSBDevice.onDeviceInitialized -= SelectedDevice_onDeviceInitialized;
			}

			// Assigned before the matching-device lookup, so the reentrant call from
			// SetSelectedWifiDevice sees the new value and returns early.
			_selectedUSBDevice = usbDevice;

			if (_selectedUSBDevice != null)
			{
				if (_selectedUSBDevice.TryGetMatchingDevice(out IWiFiDevice wifiDevice))
				{
					SetSelectedWifiDevice(wifiDevice);
				}

				_selectedUSBDevice.onDeviceStatusUpdate += SelectedDevice_onDeviceStatusUpdate;
				_selectedUSBDevice.onDeviceInitialized += SelectedDevice_onDeviceInitialized;
			}

			// Runs after both references are settled, so every tab panel receives the final USB
			// and WiFi pair.
			SetSelectedDeviceInPanels();

			RaiseOnValueChanged();
		}

		private void SetSelectedWifiDevice(IWiFiDevice wifiDevice)
		{
			// Mirror of SetSelectedUsbDevice; this guard stops the reentrant call coming back from
			// the USB side.
			if (_selectedWifiDevice == wifiDevice)
			{
				return;
			}

			if (_selectedWifiDevice != null)
			{
				_selectedWifiDevice.onDeviceStatusUpdate -= SelectedDevice_onDeviceStatusUpdate;
				_selectedWifiDevice.onDeviceInitialized -= SelectedDevice_onDeviceInitialized;
			}

			// Assigned before the lookup for the same reason as in SetSelectedUsbDevice.
			_selectedWifiDevice = wifiDevice;

			if (_selectedWifiDevice != null)
			{
				if (_selectedWifiDevice.TryGetMatchingDevice(out IUSBDevice usbDevice))
				{
					SetSelectedUsbDevice(usbDevice);
				}

				_selectedWifiDevice.onDeviceStatusUpdate += SelectedDevice_onDeviceStatusUpdate;
				_selectedWifiDevice.onDeviceInitialized += SelectedDevice_onDeviceInitialized;
			}

			SetSelectedDeviceInPanels();

			RaiseOnValueChanged();
		}

		private void SetSelectedDeviceInPanels()
		{
			foreach (var panel in _panels.Values)
			{
				panel.SetSelectedDevice(_selectedUSBDevice, _selectedWifiDevice);
			}
		}

		private bool HasAnyDeviceInitialized()
		{
			if (_selectedUSBDevice?.HasInitialized ?? false)
			{
				return true;
			}

			if (_selectedWifiDevice?.HasInitialized ?? false)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The checks run in order and the first failing one decides. Passing false skips only the
		/// reboot check, which is how the back button stays usable while the tabs are locked for a
		/// reboot.
		/// </summary>
		private bool GetDeviceAvailability(bool checkRebootRequired = true)
		{
			if (SelectedDevice == null)
			{
				return false;
			}
			else if (IsUSBCommandOngoing)
			{
				return false;
			}
			else if (SelectedDevice.IsUpdatingFirmware)
			{
				return false;
			}
			else if (checkRebootRequired && _deviceRequiresReboot)
			{
				return false;
			}
			else if (!HasAnyDeviceInitialized())
			{
				return false;
			}

			return true;
		}

		private bool GetShowStatusMessage()
		{
			if (string.IsNullOrWhiteSpace(DeviceStatusMessage))
			{
				return false;
			}

			// The message is shown only for FIRMWARE_ERROR, DISCONNECTED or any status not listed
			// here, and only when the message text is not blank.
			switch (SelectedDevice?.GetStatus())
			{
				case null:
					return false;
				case DeviceStatus.INITIALIZING:
					return false;
				case DeviceStatus.FIRMWARE_OUTDATED:
					return false;
				case DeviceStatus.FIRMWARE_ERROR:
					return true;
				case DeviceStatus.DISCONNECTED:
					return true;
				case DeviceStatus.HUB_UPDATE_AVAILABLE:
					return false;
				case DeviceStatus.CONNECTED:
					return false;
				default:
					return true;
			}
		}

		public void InitializeDeviceView()
		{
			// The choice is made in layers. Reboot or error picks RebootRequired, Firmware or
			// Diagnostics. New firmware then overrides any of these, and otherwise a device with
			// no WiFi link goes to Wifi when that panel can take it. Example: a reboot-required
			// USB device with new firmware opens on Firmware.
			var devicePropertiesPanelView = DevicePropertiesPanelView.Info;

			if (_deviceRequiresReboot)
			{
				devicePropertiesPanelView = DevicePropertiesPanelView.RebootRequired;
			}
			else if (SelectedDevice.HasError)
			{
				devicePropertiesPanelView = SelectedDevice.ErrorType == DeviceError.OUTDATED_FIRMWARE
					? DevicePropertiesPanelView.Firmware
					: DevicePropertiesPanelView.Diagnostics;
			}

			if (SelectedDevice.HasNewFirmware())
			{
				devicePropertiesPanelView = DevicePropertiesPanelView.Firmware;
			}
			else if (_selectedWifiDevice == null && IsWifiPanelSelectable)
			{
				devicePropertiesPanelView = DevicePropertiesPanelView.Wifi;
			}

			deviceManagerPropertiesPanelView = devicePropertiesPanelView;
			RaiseOnValueChanged();
		}

		#region UI-Bound Properties

		public bool IsUSBDevice => _selectedUSBDevice != null;
		public bool IsWifiDevice => _selectedWifiDevice != null;

		/// <summary>
		/// Derived on each read from the command text and the device state, so nothing has to clear
		/// it.
		/// </summary>
		public bool BlockCloseDeviceManager => IsUSBCommandOngoing ? true : (SelectedDevice?.IsUpdatingFirmware ?? false);
		public bool IsUSBCommandOngoing => !string.IsNullOrWhiteSpace(OngoingUSBCommandText);
		public bool IsTabsMenuAvailable => GetDeviceAvailability();
		public bool IsBackButtonAvailable => GetDeviceAvailability(false);
		/// <summary>
		/// Takes the answer from the Wifi tab panel's own validity check rather than from this
		/// panel's selection.
		/// </summary>
		public bool IsWifiPanelSelectable => _panels[DevicePropertiesPanelView.Wifi].HasValidDevice;
		public bool IsFirmwarePanelSelectable => _panels[DevicePropertiesPanelView.Firmware].HasValidDevice;
		public bool ShowStatusMessage => GetShowStatusMessage();
		public bool ShowStatusErrorIcon => SelectedDevice?.GetStatus() == DeviceStatus.FIRMWARE_ERROR;
		public bool ShowStatusWarningIcon { get; private set; }
		public bool ShowStatusInfoIcon
		{
			get
			{
				switch (SelectedDevice?.GetStatus())
				{
					case DeviceStatus.FIRMWARE_OUTDATED:
						return true;
					case DeviceStatus.DISCONNECTED:
						return true;
					default:
						return false;
				}
			}
		}
		public bool IsInfoPanelActive => deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Info;
		public bool IsWifiPanelActive => deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Wifi;
		public bool IsFirmwarePanelActive => deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Firmware;
		public bool IsDiagnosticsPanelActive => deviceManagerPropertiesPanelView == DevicePropertiesPanelView.Diagnostics;
		public bool ShowDeviceHubID => !string.IsNullOrWhiteSpace(SelectedDeviceHubID);
		/// <summary>
		/// The enum's integer value, exposed for bindings that select a tab by index.
		/// </summary>
		public int DeviceManagerPropertiesPanelViewInt => (int)deviceManagerPropertiesPanelView;

		public string SelectedDeviceName => SelectedDevice?.GetDisplayName(false);
		public string SelectedDeviceHubID => SelectedDevice?.DeviceID;
		public string DeviceStatusMessage => SelectedDevice?.GetStatusMessage();
		public string OngoingUSBCommandText { get; private set; }

		public Color StatusMessageBackgroundColor => SelectedDevice.GetDeviceStatusBackgroundColor();
		public Color UsbConnectionIconColor => StudioColorManager.GetColor(IsUSBDevice ? UIColorTags.ICON_Active : UIColorTags.ICON_Disabled);
		public Color WiFiConnectionIconColor => StudioColorManager.GetColor(IsWifiDevice ? UIColorTags.ICON_Active : UIColorTags.ICON_Disabled);

		public Sprite SelectedDeviceSprite => SelectedDevice?.GetInputDeviceTypeIcon(SpriteSizes.LARGE);
		#endregion

		#region UI-Callable Methods

		/// <summary>
		/// Called from the UI to switch tabs. No availability check happens here;
		/// IsTabsMenuAvailable governs whether the tabs can be used.
		/// </summary>
		public void SetDevicePanel(DevicePropertiesPanelView panelView)
		{
			deviceManagerPropertiesPanelView = panelView;
			RaiseOnValueChanged();
		}

		#endregion
	}
}
