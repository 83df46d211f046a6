/*
 * Drives the diagnostics panel of the device manager. When a device is selected, its Wi-Fi side is
 * bound to one of the live diagnostics entries: either a single glove, or a suit plus its two
 * attached gloves. The panel also derives a user-facing error description from the device's error
 * state. Bindable getters read the flags and the current DeviceErrorInfo, and each path that
 * changes the error ends in RaiseOnValueChanged so bound UI updates. A button action writes a USB
 * hub log file on a worker task under a 60 second timeout and reports the result through a
 * notification or an error popup.
 */
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Extensions;
using Entities.Helper.CalcellationTokens;
using Entities.Persistence.Notifications;
using Jalvorix;
using Studio2.Scripts;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerDiagnosticsPanel : DeviceManagerBasePanel
    {
        // Constants
        const int DEVICE_LOG_FILE_GENERATION_TIMEOUT = 60000; // 60 seconds
        /// <summary>
        /// Magnitude of the glove container's X scale; right gloves get the negated value so the
        /// graphic is mirrored horizontally.
        /// </summary>
        const float GLOVE_PARENT_SCALE_X = 1f;
        /// <summary>
        /// Z tilt in degrees for the glove container, negated for right gloves together with the
        /// mirroring.
        /// </summary>
        const float GLOVE_ROTATION_Z = 20f;

        // Private Fields
        [SerializeField] private SmartgloveDiagnosticsEntry smartgloveDiagnosticsEntry;
        [SerializeField] private SmartsuitDiagnosticsEntry smartsuitDiagnosticsEntry;
        /// <summary>
        /// Entries for the left and right gloves attached to a glove-ready suit; only
        /// SetAsGloveReadySuit binds them and only ResetPanel clears them.
        /// </summary>
        [SerializeField] private SmartgloveDiagnosticsEntry suitGloveReadyLeftDiagnosticsEntry;
        [SerializeField] private SmartgloveDiagnosticsEntry suitGloveReadyRightDiagnosticsEntry;

        /// <summary>
        /// Null means there is no error to show; ShowErrorInfoContainer and the three ErrorInfo
        /// getters all derive from it, and the getters yield null while it is null.
        /// </summary>
        private DeviceErrorInfo _deviceError = null;


        // Getters
        public bool IsGloveReadySuit { get; private set; }
        public bool ShowErrorInfoContainer => _deviceError != null;
        /// <summary>
        /// Set only by SetAsGloveReadySuit from the suit's attached glove pair, and returned to
        /// false by ResetPanel.
        /// </summary>
        public bool HasInvalidSmartglovesPair { get; private set; }
        public string LogFileFolderPath => StudioRuntimeUnity.UsbLogFilePath;

        // Bindable Getters
        public string ErrorInfoTitle => _deviceError?.ErrorTitle;
        public string ErrorInfoDescription => _deviceError?.ErrorDescription;
        public string ErrorInfoButtonText => _deviceError?.ActionButtonText;


        // BaseDevicePanel overrides
        public override void SetSelectedDevice(IUSBDevice usbDevice, IWiFiDevice wifiDevice)
        {
            base.SetSelectedDevice(usbDevice, wifiDevice);

            // Live diagnostics are bound only from the Wi-Fi side, so a USB-only selection binds
            // no entry.
            if (wifiDevice == null)
                return;

            ISmartgloveDevice smartgloveInputDevice = wifiDevice as ISmartgloveDevice;
            if (smartgloveInputDevice != null)
            {
                smartgloveDiagnosticsEntry.SetLiveDiagnosticsDevice(wifiDevice);
                // Example: a right glove gets X scale -1 and a left glove +1, while the
                // container's current Y and Z scale are kept.
                var localScale = new Vector3(smartgloveInputDevice.IsRight ? -GLOVE_PARENT_SCALE_X : GLOVE_PARENT_SCALE_X, smartgloveDiagnosticsEntry.gloveContainer.transform.localScale.y, smartgloveDiagnosticsEntry.gloveContainer.transform.localScale.z);
                smartgloveDiagnosticsEntry.gloveContainer.transform.localScale = localScale;

                // Z becomes -20 for a right glove and +20 for a left one; X and Y are taken from
                // the x and y components of the container's current rotation.
                Quaternion rotation = Quaternion.Euler(smartgloveDiagnosticsEntry.gloveContainer.transform.rotation.x, smartgloveDiagnosticsEntry.gloveContainer.transform.rotation.y, smartgloveInputDevice.IsRight ? -GLOVE_ROTATION_Z : GLOVE_ROTATION_Z);
                smartgloveDiagnosticsEntry.gloveContainer.transform.rotation = rotation;
                // Returning here keeps a glove from also being tested as a suit below.
                return;
            }

            ISmartsuitProDevice smartsuitInputDevice = wifiDevice as ISmartsuitProDevice;
            if (smartsuitInputDevice != null)
            {
                smartsuitDiagnosticsEntry.SetLiveDiagnosticsDevice(wifiDevice);
                // Only glove-ready suits bind the two attached-glove entries; other suits leave
                // those entries untouched.
                if (smartsuitInputDevice.IsGloveReadySuit)
                {
                    var suitDevice = wifiDevice as ISmartsuitProDevice;
                    if (suitDevice != null)
                        SetAsGloveReadySuit(suitDevice);
                }
            }
    }

        public override void ResetPanel()
        {
            base.ResetPanel();

            // All four entries are cleared here, including the glove-ready ones, which
            // RefreshDeviceValues does not refresh.
            smartgloveDiagnosticsEntry.ResetDiagnosticDevice();
            smartsuitDiagnosticsEntry.ResetDiagnosticDevice();
            suitGloveReadyLeftDiagnosticsEntry.ResetDiagnosticDevice();
            suitGloveReadyRightDiagnosticsEntry.ResetDiagnosticDevice();
            IsGloveReadySuit = false;
            HasInvalidSmartglovesPair = false;
            // Recomputes the error for the reset state and raises the change notification for all
            // bindings.
            UpdateDeviceError();            
        }
        public override void RefreshDeviceValues()
        {
            base.RefreshDeviceValues();

            // Only the single-glove and suit entries are refreshed on each call.
            smartgloveDiagnosticsEntry.RefreshUIValues();
            smartsuitDiagnosticsEntry.RefreshUIValues();

            UpdateDeviceError();
        }

        void UpdateDeviceError()
        {
            // Comparing with true treats a null SelectedDevice as no error; a fresh
            // DeviceErrorInfo is built on every call so its texts follow the current ErrorType.
            if (SelectedDevice?.HasError == true)
                _deviceError = new DeviceErrorInfo(SelectedDevice.ErrorType);
            else
                _deviceError = null;

            RaiseOnValueChanged();
        }
        void SetAsGloveReadySuit(ISmartsuitProDevice smartsuitProDevice)
        {
            IsGloveReadySuit = true;
            // The helper's two out values are discarded; only its yes or no result is kept for
            // binding.
            HasInvalidSmartglovesPair = DeviceLibraryHelper.HasInvalidSmartglovesPair(smartsuitProDevice, out _, out _);

            // A glove slot that is null leaves its entry unbound on this call.
            if (smartsuitProDevice.ConnectedGloveLeft != null)
                suitGloveReadyLeftDiagnosticsEntry.SetLiveDiagnosticsDevice(smartsuitProDevice.ConnectedGloveLeft);
            if (smartsuitProDevice.ConnectedGloveRight != null)
                suitGloveReadyRightDiagnosticsEntry.SetLiveDiagnosticsDevice(smartsuitProDevice.ConnectedGloveRight);
        }

        // Private Methods - Async
        async Task GenerateUSBLogFileAsync()
        {
            // The pattern match both checks the type and captures usbDevice for the lambda below.
            // This throw happens before the try, so it is not handled here; GenerateUSBLogFile's
            // catch shows it instead.
            if (!(SelectedDevice is IUSBDevice usbDevice))
                throw new InvalidOperationException($"Device is of type {SelectedDevice.GetType().Name}, needs to be {typeof(IUSBDevice)}");

            // The using declaration disposes the source when the method returns; once 60000 ms
            // have passed, its token cancels the write.
            using var cts = CancellationHelper.GetSourceWithTimeout(DEVICE_LOG_FILE_GENERATION_TIMEOUT);
            try
            {
                SetUSBCommandStatus("Generating device log file");
                // The name uses local time to the second, in the pattern
                // usb_hub_yyyy_MM_dd-HH_mm_ss.log, so two requests within the same second resolve
                // to the same path.
                var filepath = Path.Combine(StudioRuntimeUnity.UsbLogFilePath, $"usb_hub_{DateTime.Now:yyyy_MM_dd-HH_mm_ss}.log");

                if (string.IsNullOrWhiteSpace(filepath))
                {
                    throw new InvalidOperationException("Could not generate a valid file path: " + filepath);
                }

                // Task.Run moves the device write off the calling thread; awaiting it means the
                // log, notification and status reset all follow completion.
                await Task.Run(async () =>
                {
                    await usbDevice.WriteDeviceLog(filepath, cts.Token);
                });

                Logger.Information("USB device log file generated at {filepath}", filepath);

                // The notification's "Open file" action opens the exact path just written.
                NotificationSystem.Log(
                    "Device log generated",
                    Entities.Persistence.Notifications.NotificationType.Message,
                    "Open file",
                    () => { Jalvorix.CrossPlatform.OpenFile(filepath); }
                );
            }
            catch (Exception ex)
            {
                // Failures inside the try end here with a popup and are not rethrown, so the
                // caller's catch only sees the device type check failing.
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_GENERATE_LOGFILE_FAILED, ex, this.transform);
            }
            finally
            {
                // The status text is cleared on success and on failure alike.
                SetUSBCommandStatus(null);
            }
        }

        // Bindable Actions
        public void OpenLogFileFolder()
        {
            StudioRuntimeUnity.OpenUsbDeviceLogFilesFolder();
        }

        /// <summary>
        /// This async void is bound as a UI action and nothing can await it, so every exception has
        /// to be caught here. The analytics event is sent before the device type check runs.
        /// </summary>
        public async void GenerateUSBLogFile()
        {
            try
            {
                MixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.USB_DEVICE_LOG_FILE_REQUESTED);
                await GenerateUSBLogFileAsync();
            }
            catch (Exception err)
            {

                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_GENERATE_LOGFILE_FAILED, err, this.transform);
            }
        }

        public void ErrorInfoButtonClick()
        {
            // Clicks arriving while no error is stored throw instead of being ignored.
            if (_deviceError == null)
                throw new NullReferenceException(nameof(_deviceError));

            HelpLink.OpenHelpArticle(_deviceError.HelpArticle);
        }
    }

    /// <summary>
    /// Snapshot of one DeviceError, built anew by each UpdateDeviceError call. Every text except
    /// ErrorTitle is fixed in the constructor; ErrorTitle is derived from the enum value through
    /// GetDescription.
    /// </summary>
    public class DeviceErrorInfo
    {
        const string REBOOT_DEVICE_INSTRUCTIONS = "Please unplug the device from the battery, wait 10 seconds, and try again.";
        const string CONTACT_SUPPORT_INSTRUCTIONS = "If the issue continues, please contact support.";
        const string SUPPORT_FIX_INSTRUCTIONS = "Please contact support to get it fixed.";

        public DeviceError ErrorType { get; }
        public string ErrorTitle => EnumExtensions.GetDescription(ErrorType);
        public string ErrorDescription { get; }
        public bool ShowActionButton { get; }
        public string ActionButtonText { get; }
        public HelpArticles HelpArticle { get; } = HelpArticles.HELP_CENTER_HOME;

        /// <summary>
        /// Instance field initializers run before the constructor body, so both tables are filled
        /// when the constructor looks errors up. Errors missing from this table get the fallback
        /// text.
        /// </summary>
        readonly Dictionary<DeviceError, string> _deviceErrorDescriptions = new Dictionary<DeviceError, string>()
        {
            { DeviceError.DEVICE_NOT_RECOGNIZED, "The device failed to properly load and initialize. " +
                "Ensure all devices are up-to-date when plugged in individually." },
            { DeviceError.DEVICE_NOT_INITIALIZED, "The device failed to properly load and initialize. " +
                REBOOT_DEVICE_INSTRUCTIONS + " " + CONTACT_SUPPORT_INSTRUCTIONS },
            { DeviceError.DEVICE_STARTED_IN_BOOTLOADER, "The device started in bootloader mode. " +
                REBOOT_DEVICE_INSTRUCTIONS + " " + CONTACT_SUPPORT_INSTRUCTIONS },
            { DeviceError.SENSORS_NOT_INITIALIZED, "The sensors failed to properly load. "+
                REBOOT_DEVICE_INSTRUCTIONS + " " + CONTACT_SUPPORT_INSTRUCTIONS },
            { DeviceError.SENSORS_STARTED_IN_BOOTLOADER, "The sensors started in bootloader mode. "+
                REBOOT_DEVICE_INSTRUCTIONS + " " + CONTACT_SUPPORT_INSTRUCTIONS },
            { DeviceError.SENSOR_IN_BOOTLOADER, "Some sensors started in bootloader mode. "+
                REBOOT_DEVICE_INSTRUCTIONS + " " + CONTACT_SUPPORT_INSTRUCTIONS },
            { DeviceError.SENSOR_CALIBRATION_DATA_MISSING, "One or more sensors are missing calibration values, which will cause bad motion capture data. "+
                SUPPORT_FIX_INSTRUCTIONS },
            { DeviceError.CASING_SERIAL_NUMBER_MISSING, "The device is missing its Production Assembly number, " +
                "which can cause issues such as not being recognized in Jalvorix Studio as the correct device. " + SUPPORT_FIX_INSTRUCTIONS },
            { DeviceError.DEVICE_SERIAL_NUMBER_MISSING, "The device is missing its Serial Number, " +
                "which can cause issues such as not being recognized in Jalvorix Studio as the correct device. " + SUPPORT_FIX_INSTRUCTIONS },
            { DeviceError.FIRMWARE_NOT_COMPATIBLE, "The device is running an incompatible firmware version. " +
                "Plug it in via USB and update to the latest available firmware version." }
        };

        /// <summary>
        /// Only errors listed here get an action button. DEVICE_NOT_RECOGNIZED and
        /// FIRMWARE_NOT_COMPATIBLE have descriptions but no entry, so they show no button and keep
        /// HELP_CENTER_HOME.
        /// </summary>
        readonly Dictionary<DeviceError, HelpArticles> _deviceErrorHelpArticle = new Dictionary<DeviceError, HelpArticles> ()
        {
            { DeviceError.DEVICE_NOT_INITIALIZED, HelpArticles.HELP_CENTER_HOME },
            { DeviceError.SENSORS_NOT_INITIALIZED, HelpArticles.HELP_CENTER_HOME },
            { DeviceError.DEVICE_STARTED_IN_BOOTLOADER, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
            { DeviceError.SENSORS_STARTED_IN_BOOTLOADER, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
            { DeviceError.SENSOR_IN_BOOTLOADER, HelpArticles.DEVICE_IN_BOOTLOADER_GUIDE },
            { DeviceError.SENSOR_CALIBRATION_DATA_MISSING, HelpArticles.HELP_CENTER_NEW_REQUEST },
            { DeviceError.CASING_SERIAL_NUMBER_MISSING, HelpArticles.HELP_CENTER_NEW_REQUEST },
            { DeviceError.DEVICE_SERIAL_NUMBER_MISSING, HelpArticles.HELP_CENTER_NEW_REQUEST },
        };

        public DeviceErrorInfo(DeviceError errorType)
        {
            ErrorType = errorType;
            ErrorDescription = _deviceErrorDescriptions.TryGetValue(errorType, out string description) ? description : "Please unplug the device from the battery, wait 10 seconds, and try again. If you continue to have errors, please contact support.";
            // ShowActionButton is true exactly when the error has a help-article entry.
            ShowActionButton = _deviceErrorHelpArticle.TryGetValue(errorType, out HelpArticles helpArticle);
            if (ShowActionButton)
                HelpArticle = helpArticle;
            // When the lookup fails, helpArticle holds the enum's default value. Example:
            // SENSOR_CALIBRATION_DATA_MISSING maps to HELP_CENTER_NEW_REQUEST and gives "Contact
            // support"; DEVICE_STARTED_IN_BOOTLOADER maps to the bootloader guide and gives "Find
            // out more".
            ActionButtonText = (helpArticle == HelpArticles.HELP_CENTER_NEW_REQUEST) ? "Contact support" : "Find out more";
        }
    }
}
