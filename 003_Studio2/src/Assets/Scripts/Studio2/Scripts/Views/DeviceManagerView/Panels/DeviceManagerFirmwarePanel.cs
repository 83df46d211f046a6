/*
 * Drives the firmware panel of the device manager. It reports whether hub and sensor updates
 * exist, builds the instruction text, and runs updates, reinstalls and a sensor boot-mode command
 * on the selected USB device. An install runs SetIsUpdating(true), then the hub flash, then the
 * sensor flash, then SetIsUpdating(false). The closing call is also made on failure, so the Wi-Fi
 * blacklist is lifted and USB listening resumes. _deviceFirmwareStatus is written by SetIsUpdating
 * and SetDeviceFirmwareStatus, and only ResetPanel returns it to None. The public async void
 * actions are the UI entry points and turn each exception into an error popup.
 */
using Assets.Studio2.Scripts.UI;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerFirmwarePanel : DeviceManagerBasePanel
    {
        // Private Fields
        IPAddress _deviceIpBeingUpdated;
        /// <summary>
        /// Exposed to bindings as an int through FirmwareInfoStatusInt.
        /// </summary>
        DeviceFirmwareStatus _deviceFirmwareStatus = DeviceFirmwareStatus.None;
        /// <summary>
        /// Switched to UpdatingFirmware while an update runs and back to InfoView when it ends, on
        /// success or failure.
        /// </summary>
        FirmwareUpdatePanelView _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;

        // Getters
        public override bool HasValidDevice => CanUpgradeFirmware;

        // Bindable Getters
        public bool ShowInstallFirmwareButton => (SelectedUSBDevice as IDevice)?.HasInitialized == true;
        public int FirmwareInfoStatusInt => (int)_deviceFirmwareStatus;
        public int FirmwareUpdatePanelViewInt => (int)_firmwareUpdatePanelView;

        // Bindable Getters - Texts
        public string HubFirmwareStatusText => NewHubFirmwareAvailable ? "Hub update available" : "Hub up-to-date";
        public string SensorFirmwareStatusText => NewSensorFirmwareAvailable ? "Sensor update available" : "Sensors up-to-date";
        public string FirmwareInstructionsText => GetFirmwareUpdateInstructionsText();
        public string FirmwareInstallButtonText => "Update firmware";
        public string FirmwareUpdateStatusText => SelectedUSBDevice == null ? null : InputDeviceUtilities.GetStatusMessage(SelectedUSBDevice);

        public string WifiDeviceInstructionsTitle => "Connect device via USB";
        public string WifiDeviceInstructionsDescription => "You need to connect your device via USB in order to update or re-install firmware.";

        public override void ResetPanel()
        {
            base.ResetPanel();
            // Also drops the result of an earlier update, so UpdateCompleted or UpdateFailed stops
            // sticking.
            CannotUpgradeReasonText = null;
            _deviceFirmwareStatus = DeviceFirmwareStatus.None;
            _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;
            RaiseOnValueChanged();
        }

        public override void RefreshDeviceValues()
        {
            base.RefreshDeviceValues();
            SetDeviceFirmwareStatus();
        }

        void SetDeviceFirmwareStatus()
        {
            // Once an update has completed or failed, that result survives every refresh until
            // ResetPanel.
            if (_deviceFirmwareStatus != DeviceFirmwareStatus.UpdateFailed
                && _deviceFirmwareStatus != DeviceFirmwareStatus.UpdateCompleted)
            {
                // With no update available the status is left as it was, for example None.
                if (FirmwareUpdateAvailable)
                {
                    // Example: an update is available on a Wi-Fi-only selection, giving
                    // ConnectViaUSB; with a USB device it gives InstallFirmware.
                    _deviceFirmwareStatus = SelectedUSBDevice == null ? DeviceFirmwareStatus.ConnectViaUSB
                        : DeviceFirmwareStatus.InstallFirmware;
                }
            }
            RaiseOnValueChanged();
        }

        // Private Methods
        void BlacklistIPAddress(IPAddress ipAddressToBlacklist = null)
        {
            // Null, as on a USB-only selection, is a no-op and leaves the field null, so nothing
            // is unblacklisted later.
            if (ipAddressToBlacklist == null)
                return;

            _deviceIpBeingUpdated = ipAddressToBlacklist;
            StudioRuntimeUnity.WifiManager.BlacklistIPAddress(_deviceIpBeingUpdated);
        }

        void UnBlacklistDeviceIPAddress()
        {
            // Clearing the field afterwards turns a repeated call into a no-op.
            if (_deviceIpBeingUpdated == null)
                return;

            StudioRuntimeUnity.WifiManager.UnBlacklistIPAddress(_deviceIpBeingUpdated);
            _deviceIpBeingUpdated = null;
        }

        async Task SetIsUpdating(bool isUpdating, Exception exception = null)
        {
            if (isUpdating)
            {
                // We want to blacklist any devices that are still pushing updates, while we update firmware
                // With our blacklist, we don't receive updates, but won't lose them if we switch back again
                BlacklistIPAddress(SelectedWifiDevice?.IPAddress);

                // Since USB devices does not have a broadcast, we can safely stop listening for USB devices during the process
                await StudioRuntimeUnity.USBManager.StopListening();
                // The panel view and the global firmware update mode switch only after USB
                // listening has stopped.
                _firmwareUpdatePanelView = FirmwareUpdatePanelView.UpdatingFirmware;
                StudioUIManager.uiContextManager.SetIsInFirmwareUpdateMode(true);
            }
            else
            {
                UnBlacklistDeviceIPAddress();

                // Listening restarts before any reinitialization, on success and on failure.
                await StudioRuntimeUnity.USBManager.StartListening();

                if (exception == null)
                {
                    // initialize is now called manually after firmware updates has completed
                    await SelectedUSBDevice.InitializeDevice();

                    if (SelectedWifiDevice != null)
                        await SelectedWifiDevice.InitializeDevice();

                    _deviceFirmwareStatus = DeviceFirmwareStatus.UpdateCompleted;
                }
                else
                {
                    // A failed update reinitializes neither device.
                    _deviceFirmwareStatus = DeviceFirmwareStatus.UpdateFailed;
                }

                _firmwareUpdatePanelView = FirmwareUpdatePanelView.InfoView;
                StudioUIManager.uiContextManager.SetIsInFirmwareUpdateMode(false);
            }

            RaiseOnValueChanged();
        }

        async Task InstallLatestFirmware(bool forceReinstall = false)
        {
            if (SelectedUSBDevice == null)
                throw new NullReferenceException(nameof(SelectedUSBDevice));

            // The metric and log info are taken before the try so the catch can report a failure
            // at any step.
            var upgradeFirmwareMetric = LiveProductionMetricFactory.InitiateNewUpgradeFirmwareMetric();
            var deviceLogInfo = SelectedUSBDevice!.GetLogInfo();

            try
            {
                await SetIsUpdating(true);

                bool hubFirmwareUpdated = false;
                bool sensorFirmwareUpdated = false;

                // Installed versions are read before flashing so the analytics event below can
                // report the old versions next to the latest ones.
                var installedHubFw = InstalledHubFirmware;
                var installedSensorFw = InstalledSensorFirmware;

                // forceReinstall flashes the hub even when it is up to date; the tracking call
                // receives whether a newer version really existed.
                if (NewHubFirmwareAvailable || forceReinstall)
                {
                    MixPanelTrackingManager.TrackHubFirmwareUpdateRequested(SelectedUSBDevice, NewHubFirmwareAvailable);
                    await InputDeviceUtilities.UpdateHubFirmware(SelectedUSBDevice);
                    hubFirmwareUpdated = true;
                }

                // Sensors are flashed after the hub and only on devices that have them; for
                // example, a forced reinstall on a device without sensors flashes only the hub.
                if (DeviceHasSensors && (NewSensorFirmwareAvailable || forceReinstall))
                {
                    MixPanelTrackingManager.TrackSensorFirmwareUpdateRequested(SelectedUSBDevice, NewSensorFirmwareAvailable);
                    await InputDeviceUtilities.UpdateSensorsFirmware(SelectedUSBDevice);
                    sensorFirmwareUpdated = true;
                }

                MixPanelTrackingManager.TrackFirmwareUpdated(SelectedUSBDevice, hubFirmwareUpdated, installedHubFw, LatestHubFirmware, sensorFirmwareUpdated, installedSensorFw, LatestSensorFirmware);
                // Success is recorded before SetIsUpdating(false); if reinitialization then
                // throws, the catch records a failure on the same metric.
                upgradeFirmwareMetric.Succeeded();
                await SetIsUpdating(false);
            }
            catch (Exception ex)
            {
                upgradeFirmwareMetric.Failed(ex);

                // A missing firmware file gets its own popup here, with no parent transform; USB
                // command errors are logged with their decoded code info.
                if (ex is FileNotFoundException fnfEx)
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, fnfEx, null);
                }
                // Log specific known USBCommandExceptions
                else if (ex is USBCommandException usbCommandException)
                {
                    var errorInfo = USBErrorCodes.GetErrorInfo(usbCommandException.resultCode, usbCommandException.errorCodeType);
                    Logger.Error(usbCommandException, $"{errorInfo}", deviceLogInfo);
                }

                // Unblock communication to sensors by setting status false
                // ! If the updating is interrupted, the sensors will be stuck do not show up as devices
                await SetIsUpdating(false, ex);

                Logger.Error(ex, "Firmware update failed for {Device}", deviceLogInfo);
                // Wrapping the error in an ErrorCodeException lets the public actions show this
                // specific code.
                throw new ErrorCodeException(ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED, ex);
            }
        }

        async Task SetSensorsToBootAsync()
        {
            if (SelectedUSBDevice == null)
                throw new NullReferenceException(nameof(SelectedUSBDevice));

            try
            {
                // The status text shows while the command runs and is cleared in finally.
                SetUSBCommandStatus("Setting sensors to boot mode");

                // Task.Run moves the device command off the calling thread.
                await Task.Run(async () =>
                {
                    await SelectedUSBDevice.SetSensorsToBoot();
                });
            }
            catch (Exception ex)
            {
                // SelectedUSBDevice is read again here after the await, with fallback text for
                // when it is null by then.
                var deviceLogInfo = SelectedUSBDevice?.GetLogInfo() ?? "SelectedUSBDevice is null";

                if (ex is USBCommandException usbCommandException)
                {
                    var errorInfo = USBErrorCodes.GetErrorInfo(usbCommandException.resultCode, usbCommandException.errorCodeType);
                    Logger.Error(usbCommandException, $"{errorInfo}", deviceLogInfo);
                }
                else
                {
                    Logger.Error(ex, "Failed to set sensors to bootloader mode for device: {Device}", deviceLogInfo);
                }

                // Every failure leaves as an ErrorCodeException carrying the boot-mode code.
                throw new ErrorCodeException(ErrorCode.DEVICE_SET_SENSORS_TO_BOOT_FAILED, ex);
            }
            finally
            {
                SetUSBCommandStatus(null);
            }
        }

        // Bindable MB API Getter Methods
        public string GetFirmwareUpdateInstructionsText()
        {
            // The reason upgrading is blocked comes first, then the update instructions, and null
            // when neither applies; for example, an update over Wi-Fi only gives the USB prompt.
            if (CanUpgradeFirmware == false)
            {
                return CannotUpgradeReasonText;
            }
            if (FirmwareUpdateAvailable)
            {
                if (!IsUSBDevice)
                {
                    return "Connect your device via USB to update firmware.";
                }
                return "<b>Don't disconnect</b> your device while updating the firmware or it may stop working.";
            }
            return null;
        }


        // Bindable Actions - Async
        public async void UpgradeFirmware()
        {
            // This async void cannot be awaited, so every exception stops here: an
            // ErrorCodeException keeps its own code, and anything else is shown as a firmware
            // update failure.
            try
            {
               await InstallLatestFirmware();
            }
            catch (ErrorCodeException err)
            {
                ErrorPopupPanel.ShowMessage(err, this.transform);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED, err, this.transform);
            }
        }

        public async void SetSensorsToBoot()
        {
            // Same handling as UpgradeFirmware, but with the boot-mode failure code as the
            // fallback.
            try
            {
                await SetSensorsToBootAsync();
            }
            catch (ErrorCodeException err)
            {
                ErrorPopupPanel.ShowMessage(err, this.transform);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_SET_SENSORS_TO_BOOT_FAILED, err, this.transform);
            }
        }
        
        public async void ReinstallFirmware()
        {
            try
            {
                // Flashes the hub, and the sensors when the device has them, whether or not newer
                // firmware exists.
                await InstallLatestFirmware(forceReinstall: true);
            }
            catch (ErrorCodeException err)
            {
                ErrorPopupPanel.ShowMessage(err, this.transform);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED, err, this.transform);
            }
        }


        public void OpenLatestReleaseNotes()
        {
            HelpArticles helpArticle;
            // Any device kind other than suit, gloves or coil reaches default and throws
            // NotImplementedException before an article opens.
            switch (DeviceLibraryHelper.GetInputDevice(SelectedDevice, false))
            {
                case DeviceLibrary.InputDevices.Suit:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_SMARTSUIT;
                    break;
                case DeviceLibrary.InputDevices.Smartgloves:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_SMARTGLOVES;
                    break;
                case DeviceLibrary.InputDevices.CoilPro:
                    helpArticle = HelpArticles.FIRMWARE_RELEASE_NOTES_COIL_PRO;
                    break;
                default:
                    throw new NotImplementedException();
            }

            HelpLink.OpenHelpArticle(helpArticle);
        }
    }
}
