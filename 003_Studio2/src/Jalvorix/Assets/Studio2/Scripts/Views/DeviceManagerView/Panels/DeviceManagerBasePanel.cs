/*
 * Serves as the base for the device manager's tab panels. The floating panel feeds each one the
 * current USB and WiFi pair through SetSelectedDevice, which, when a device is present, runs
 * OnDeviceInitialized to cache identity, firmware and sensor data, then RefreshDeviceValues.
 * Subclasses report USB command progress through SetUSBCommandStatus, and the floating panel
 * combines those reports into one command status. ResetPanel clears both the selection and the
 * cached values when the manager closes.
 */
using System;
using EntityTypes;
using Logger = Serilog.ILogger;
using Assets.Studio2.Scripts.Utilities;
using Entities.Abstractions.Helper;
using Studio2.Scripts.Utilities;
using DeviceLibrary.Interfaces;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;
using DeviceLibrary.Models;
using DeviceLibrary.Helpers;
using UnityEngine;
using DeviceLibrary;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
	public abstract class DeviceManagerBasePanel : SerializedPropertyBase
	{
		public event EventHandler<string> onUSBCommandStatusChanged;

		public virtual bool HasValidDevice => SelectedDevice != null;
		/// <summary>
		/// The USB device takes precedence when both are set, matching the floating panel's choice.
		/// </summary>
		protected IDevice SelectedDevice => SelectedUSBDevice as IDevice ?? SelectedWifiDevice as IDevice;
		protected IUSBDevice SelectedUSBDevice { get; private set; }
		protected IWiFiDevice SelectedWifiDevice { get; private set; }
		protected ComSensorData DeviceSensorData { get; private set; }
		protected bool IsUSBCommandOngoing { get; private set; }

		/// <summary>
		/// These fields receive the out values of the firmware queries in OnDeviceInitialized and
		/// feed the version text properties.
		/// </summary>
		protected FirmwareVersion InstalledHubFirmware;
		protected FirmwareVersion LatestHubFirmware;
		protected FirmwareVersion InstalledSensorFirmware;
		protected FirmwareVersion LatestSensorFirmware;
		protected string CannotUpgradeReasonText;

		[StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
		protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;

		protected Logger Logger;

		protected override void Awake()
		{
			base.Awake();
			Logger = Entities.Abstractions.Helper.Logger.GetLogger<DeviceManagerInfoPanel>().WithUnityContext(this);

			// Visibility of USB device functions is global, so a change to it only needs a rebind
			// of the UI values.
			HideFeaturesManager.usbDeviceFunctions.isVisible.onValueChanged += UsbFunctionsVisible_onValueChanged;
		}

		protected virtual void OnDestroy()
		{
			HideFeaturesManager.usbDeviceFunctions.isVisible.onValueChanged -= UsbFunctionsVisible_onValueChanged;
		}

		protected virtual void UsbFunctionsVisible_onValueChanged(object sender, bool e)
		{
			RaiseOnValueChanged();
		}

		#region Derived Classes can override

		public virtual void SetSelectedDevice(IUSBDevice usbDevice, IWiFiDevice wifiDevice)
		{
			SelectedUSBDevice = usbDevice;
			SelectedWifiDevice = wifiDevice;

			// Sensor data is reset first, so that a null selection leaves empty data rather than
			// the previous device's readings.
			DeviceSensorData = new ComSensorData();

			// OnDeviceInitialized throws without a device, so it runs only when at least one
			// reference is set.
			if (SelectedDevice != null)
			{
				OnDeviceInitialized();
			}

			RaiseOnValueChanged();
		}

		public virtual void ResetPanel()
		{
			// Clears the selection before the cached values, so nothing cached from the old device
			// is left behind.
			SetSelectedDevice(null, null);

			DeviceTypeName = null;
			DeviceIcon = null;

			DeviceID = null;
			DeviceSerialNumber = null;
			DeviceCPUID = null;
			DeviceProdAssy = null;

			CanUpgradeFirmware = false;
			NewHubFirmwareAvailable = false;
			NewSensorFirmwareAvailable = false;

			// Replacing the versions with fresh instances makes the version text properties stop
			// showing the old device's numbers.
			LatestHubFirmware = new FirmwareVersion();
			InstalledHubFirmware = new FirmwareVersion();
			InstalledSensorFirmware = new FirmwareVersion();
			LatestSensorFirmware = new FirmwareVersion();

			RaiseOnValueChanged();
		}

		public virtual void OnDeviceInitialized()
		{
			if (SelectedDevice == null)
			{
				throw new InvalidOperationException($"{nameof(SelectedDevice)} has not been set");
			}

			DeviceTypeName = DeviceLibraryHelper.GetInputDeviceDisplayName(SelectedDevice, false);
			DeviceIcon = SelectedDevice.GetInputDeviceTypeIcon(SpriteSizes.LARGE);

			DeviceID = SelectedDevice.DeviceID;
			DeviceSerialNumber = SelectedDevice.HubSerialNumber;
			DeviceCPUID = SelectedDevice.HubCpuID;
			DeviceProdAssy = SelectedDevice.HubProductionAssemblyNumber;

			// The out arguments write straight into the protected fields, so the reason text and
			// the version fields change together with their flags.
			CanUpgradeFirmware = SelectedDevice.CanUpgradeFirmware(out CannotUpgradeReasonText);
			NewHubFirmwareAvailable = SelectedDevice.HasNewHubFirmware(out LatestHubFirmware, out InstalledHubFirmware);
			// For a device without sensors the sensor firmware query is skipped, so the sensor
			// version fields keep whatever values they held before.
			NewSensorFirmwareAvailable = DeviceHasSensors && SelectedDevice.HasNewSensorFirmware(out LatestSensorFirmware, out InstalledSensorFirmware);

			DeviceSensorData = DeviceHasSensors && SelectedDevice.TryGetSensorData(out var sensorData) ? sensorData : new ComSensorData();

			// Runs last so that overrides of RefreshDeviceValues see the values updated above.
			RefreshDeviceValues();
		}

		public virtual void RefreshDeviceValues()
		{
			RaiseOnValueChanged();
		}

		protected void SetUSBCommandStatus(string statusMessage)
		{
			// A null or blank message means the command has finished. Listeners receive the raw
			// text, and the floating panel stores it as its ongoing command text.
			IsUSBCommandOngoing = !string.IsNullOrWhiteSpace(statusMessage);
			onUSBCommandStatusChanged?.Invoke(this, statusMessage);
		}

		#endregion

		#region UI-Bound Properties

		public bool IsUSBDevice => SelectedUSBDevice != null;
		public bool IsWifiDevice => SelectedWifiDevice != null;

		public bool DeviceHasSensors => SelectedDevice?.HasSensors ?? false;

		public bool IsRenamable => SelectedDevice?.SupportsCustomName ?? false;
		public bool FirmwareUpdateAvailable => NewHubFirmwareAvailable || NewSensorFirmwareAvailable;
		public bool NewHubFirmwareAvailable { get; private set; }
		public bool NewSensorFirmwareAvailable { get; private set; }
		public bool CanUpgradeFirmware { get; private set; }

		public string DeviceID { get; private set; }
		public string DeviceSerialNumber { get; private set; }
		public string DeviceCPUID { get; private set; }
		public string DeviceProdAssy { get; private set; }
		public string DeviceLongName => SelectedDevice?.CustomName;
		public string DeviceTypeName { get; private set; }
		/// <summary>
		/// Each text formats the cached version with a "v" prefix; after a reset it formats a fresh
		/// FirmwareVersion.
		/// </summary>
		public string InstalledHubFirmwareText => $"v{InstalledHubFirmware}";
		public string AvailableHubFirmwareText => $"v{LatestHubFirmware}";
		public string InstalledSensorFirmwareText => $"v{InstalledSensorFirmware}";
		public string AvailableSensorFirmwareText => $"v{LatestSensorFirmware}";

		public Sprite DeviceIcon { get; private set; }
		#endregion
	}
}
