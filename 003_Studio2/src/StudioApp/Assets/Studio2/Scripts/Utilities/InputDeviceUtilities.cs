using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper.CalcellationTokens;
using EntityTypes;
using EntityTypes.Enums;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.UI.PopupPanels;
using Assets.Studio2.Scripts.Views.SceneView;
using UnityEngine.UI;

namespace Studio2.Scripts.Utilities 
{ 
    public static class InputDeviceUtilities 
    { 
        private static string GetFirmwareFolderPath() 
        { 
            return Path.Combine(Application.streamingAssetsPath, "Firmware"); 
        }

        /// <summary>
        /// Gets the display name for the input device.
        /// </summary>
        /// <param name="inputDevice"></param>
        /// <param name="includeDeviceID"></param>
        /// <returns></returns>
        public static string GetDisplayName(this IInputDevice inputDevice, bool includeDeviceID = true)
        {
            // sometime we do not get the device right away, e.g. live input device and then we only have the IInputdevice
            // and then the display name might be incorrect, so make sure we have the correct device type by looking it up
            if (inputDevice is not IDevice && inputDevice.TryGetDevice(out IDevice device))
            {
                inputDevice = device;
            }

            return DeviceLibraryHelper.GetDeviceDisplayName(inputDevice, includeDeviceID);
        }
        
        /// <summary>
        /// Gets the icon of the Input Device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Sprite GetInputDeviceTypeIcon(this IInputDevice device, SpriteSizes size = SpriteSizes.SMALL)
        {
            return GetInputDeviceTypeIcon(device.GetInputDeviceType(), size);
        }

        /// <summary>
        /// Gets the icon of the Input Device type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Sprite GetInputDeviceTypeIcon(this InputDeviceTypes deviceType, SpriteSizes size = SpriteSizes.SMALL)
        {
            return size switch
            {
                SpriteSizes.EXTRA_SMALL => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsExtraSmall[deviceType],
                SpriteSizes.SMALL => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsSmall[deviceType],
                SpriteSizes.LARGE => StudioIconManager.Config.deviceIcons.inputDeviceTypeIconsLarge[deviceType],
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Gets the icon of the Input Device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Sprite GetInputDeviceIcon(this IInputDevice device, SpriteSizes size = SpriteSizes.SMALL)
        {
            return GetInputDeviceIcon(device.GetInputDevice(true), size);
        }

        /// <summary>
        /// Gets the icon of the Input Device type
        /// </summary>
        /// <param name="device"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Sprite GetInputDeviceIcon(this InputDevices device, SpriteSizes size = SpriteSizes.SMALL)
        {
            return size switch
            {
                SpriteSizes.EXTRA_SMALL => StudioIconManager.Config.deviceIcons.inputDeviceIconsExtraSmall[device],
                SpriteSizes.SMALL => StudioIconManager.Config.deviceIcons.inputDeviceIconsSmall[device],
                SpriteSizes.LARGE => StudioIconManager.Config.deviceIcons.inputDeviceIconsLarge[device],
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Gets the standardized message for a device connection/disconnection state change.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="deviceAdded"></param>
        /// <returns></returns>
        public static string GetDeviceConnectionChangedMessage(this IDevice device, bool deviceAdded)
        {
            return GetDeviceConnectionChangedMessage(device.GetInputDeviceDisplayName(false), deviceAdded, device.GetConnectionType().GetDescription()); 
        }

        /// <summary>
        /// Gets the standardized message for a live input device connection/disconnection state change.
        /// </summary>
        /// <param name="liveInput"></param>
        /// <param name="actionAdded"></param>
        /// <returns></returns>
        public static string GetDeviceConnectionChangedMessage(this UILiveInput liveInput, bool actionAdded)
        {
            return GetDeviceConnectionChangedMessage(liveInput.InputDevice.GetDescription(), actionAdded, ConnectionType.WiFi.GetDescription()); 
        }

        /// <summary>
        /// Return a message dependent on the device name, connection status and connection type.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceAdded"></param>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        private static string GetDeviceConnectionChangedMessage(string deviceName, bool deviceAdded, string connectionType)
        {
            return deviceAdded ? $"{deviceName} connected via {connectionType}" : $"{deviceName} disconnected from {connectionType}"; 
        }

        /// <summary>
        /// Checks if the USB device has a firmware upgrade.
        /// </summary>
        public static bool CanUpgradeFirmware(this IDevice device, out string cannotUpgradeReason)
        {
            cannotUpgradeReason = null;
            try
            {
                return device.CanUpgradeFirmware(GetFirmwareFolderPath(), out cannotUpgradeReason);
            }
            catch (FileNotFoundException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
                return false;
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED, e);
                return false;
            }
        }

        /// <summary>
        /// Checks if the USB device has a new firmware available.
        /// </summary>
        public static bool HasNewFirmware(this IDevice device)
        {
            if (device == null)
            {
                return false;
            }
            
            try
            {
                return device.HasNewFirmware(GetFirmwareFolderPath());
            }
            catch (FileNotFoundException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
                return false;
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED, e);
                return false;
            }
        }

        /// <summary>
        /// Checks if the USB device has a new Hub firmware version available.
        /// Returns the available and current firmware version.
        /// </summary>
        public static bool HasNewHubFirmware(this IDevice device, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion)
        {
            latestVersion = default;
            currentVersion = default;

            try
            {
                return device.HasNewHubFirmware(GetFirmwareFolderPath(), out latestVersion, out currentVersion);
            }
            catch (FileNotFoundException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
                return false;
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED, e);
                return false;
            }
        }

        /// <summary>
        /// Checks if the USB device has a new sensor firmware version available.
        /// Returns the available and current firmware version.
        /// </summary>
        public static bool HasNewSensorFirmware(this IDevice device, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion)
        {
            latestVersion = default;
            currentVersion = default;

            try
            {
                return device.HasNewSensorFirmware(GetFirmwareFolderPath(), out latestVersion, out currentVersion);
            }
            catch (FileNotFoundException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
                return false;
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED, e);
                return false;
            }
        }
        
        /// <summary>
        /// Gets the latest Coil firmware version available.
        /// Returns a default FirmwareVersion if the check fails.
        /// </summary>
        public static FirmwareVersion GetLatestCoilFirmwareVersion()
        {
            try
            {
                return DeviceLibraryHelper.GetLatestAvailableCoilFirmwareVersion(GetFirmwareFolderPath());
            }
            catch (FileNotFoundException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND, e);
                return default;
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED, e);
                return default;
            }
        }

        /// <summary>
        /// Updates the USB device's hub firmware.
        /// </summary>
        public static async Task UpdateHubFirmware(this IUSBDevice device)
        {
            await Task.Run(async () =>
            {
                await device.UpdateHubFirmware(GetFirmwareFolderPath(), CancellationToken.None);
            });
        }

        /// <summary>
        /// Updates the USB device's sensors firmware.
        /// </summary>
        public static async Task UpdateSensorsFirmware(this IUSBDevice device)
        {
            await Task.Run(async () =>
            {
                await device.UpdateSensorFirmware(GetFirmwareFolderPath(), CancellationToken.None);
            });
        }

        /// <summary>
        /// Sets Boost Mode for the smartsuit pro that also logs it as a notification.
        /// </summary>
        public static async Task SetBoostMode(this ISmartsuitProDevice device, bool enableBoostMode, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false, false))
            {
                return;
            }
            
            try
            {
                await device.SetBoostModeEnabled(enableBoostMode);
                NotificationSystem.Log(device.IsBoostModeEnabled ? $"Boost Mode enabled for {device.GetDisplayName()}" : $"Boost Mode disabled for {device.GetDisplayName()}", NotificationType.Message);

                mixPanelTrackingManager.TrackBoostModeToggled(enableBoostMode);
            }
            catch (Exception e)
            {
                throw new ErrorCodeException(ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, e);
            }
        }
        
        /// <summary>
        /// Renames the device and tracks the rename.
        /// </summary>
        public static async Task RenameDevice(this IDevice device, string newName, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            using CancellationTokenSource tokenSource = CancellationHelper.GetSourceWithTimeout(15000);
            try
            {
                await Task.Run(async () =>
                {
                    await device.SetDeviceName(newName);
                }); 
                
                await device.UpdateOtherDeviceName();
                
                mixPanelTrackingManager.TrackDeviceRenamed(device);
            }
            catch (Exception e)
            {
                throw new ErrorCodeException(ErrorCode.DEVICE_RENAME_FAILED, e);
            }
        }

        /// <summary>
        /// If the other device exists it will also be updated.
        /// E.g. if a Smartglove is on WiFi, its USB counter part will be updated.
        /// </summary>
        private static async Task UpdateOtherDeviceName(this IDevice device)
        {
            if (TryGetMatchingDevice(device, out IDevice matchingDevice))
            {
                await Task.Run(async () =>
                {
                    await matchingDevice.LoadDeviceName();
                });
            }
        }

        /// <summary>
        /// Checks the device firmware and performs an update check.
        /// </summary>
        public static DeviceStatus GetStatus(this IDevice device)
        {
            return device.GetStatus(GetFirmwareFolderPath());
        }

        /// <summary>
        /// Gets the device status message.
        /// </summary>
        public static string GetStatusMessage(this IDevice device)
        {
            return device.GetStatusMessage(GetFirmwareFolderPath());
        }

        /// <summary>
        /// Gets the Device Status Color.
        /// </summary>
        public static Color GetDeviceStatusColor(this IDevice device)
        {
            if (device == null)
            {
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusDisconnected);
            }
            
            return StudioColorManager.GetColor(device.GetStatus() switch
            {
                DeviceStatus.FIRMWARE_ERROR => UIColorTags.InputDeviceStatusError,
                DeviceStatus.FIRMWARE_OUTDATED => UIColorTags.InputDeviceStatusUpdateAvailable,
                DeviceStatus.HUB_UPDATE_AVAILABLE => UIColorTags.InputDeviceStatusUpdateAvailable,
                DeviceStatus.CONNECTED => UIColorTags.InputDeviceStatusConnected,
                DeviceStatus.INITIALIZING => UIColorTags.InputDeviceStatusInitializing,
                DeviceStatus.DISCONNECTED => UIColorTags.InputDeviceStatusDisconnected,
                _ => throw new NotImplementedException()
            });
        }

        /// <summary>
        /// Gets the Device Status Background Color.
        /// </summary>
        public static Color GetDeviceStatusBackgroundColor(this IDevice device)
        {
            if (device == null)
            {
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusDisconnectedBg);
            }
            
            return StudioColorManager.GetColor(device.GetStatus() switch
            {
                DeviceStatus.FIRMWARE_ERROR => UIColorTags.InputDeviceStatusErrorBg,
                DeviceStatus.FIRMWARE_OUTDATED => UIColorTags.InputDeviceStatusUpdateAvailableBg,
                DeviceStatus.HUB_UPDATE_AVAILABLE => UIColorTags.InputDeviceStatusUpdateAvailableBg,
                DeviceStatus.CONNECTED => UIColorTags.InputDeviceStatusConnectedBg,
                DeviceStatus.INITIALIZING => UIColorTags.InputDeviceStatusInitializingBg,
                DeviceStatus.DISCONNECTED => UIColorTags.InputDeviceStatusDisconnectedBg,
                _ => throw new NotImplementedException()
            });
        }
        
        /// <summary>
        /// Gets the Device Connection Image.
        /// </summary>
        public static Sprite GetDeviceConnectionTypeIcon(this IDevice device)
        {
            return device?.GetConnectionType() switch
            {
                ConnectionType.USB => StudioIconManager.Config.deviceIcons.deviceConnectivityIcons.usbConnection,
                ConnectionType.WiFi => StudioIconManager.Config.deviceIcons.deviceConnectivityIcons.wifiConnection,
                // return default sprite in case we do not have the device handy and do not know the device type yet.
                _ => StudioIconManager.Config.defaultSprite
            };
        }
        
        /// <summary>
        /// Gets the Device Connection Image color.
        /// </summary>
        public static Color GetDeviceConnectionTypeIconColor(this IDevice device)
        {
            return device?.GetConnectionType() switch
            {
                ConnectionType.USB => StudioColorManager.GetColor(UIColorTags.InputDeviceConnectionUSB),
                ConnectionType.WiFi => StudioColorManager.GetColor(UIColorTags.InputDeviceConnectionWifi),
                // return invalid color in case we do not have the device handy and do not know the device type yet.
                _ => StudioColorManager.GetColor(StudioColorTags.ColorNotFound)
            };
        }
        
        /// <summary>
        /// Tries to get a device of a specific connection type.
        /// </summary>
        public static bool TryGetDevice<T>(this IInputDevice inputDevice, out T device) where T : IDevice
        {
            return DeviceLibraryHelper.TryGetDevice(StudioRuntimeUnity.WifiManager, inputDevice, out device) ||
                   DeviceLibraryHelper.TryGetDevice(StudioRuntimeUnity.USBManager, inputDevice, out device);
        }
        
        /// <summary>
        /// Tries to get a device of the other connection type.
        /// E.g. if a Smartglove is on WiFi, it will try to find its USB counter part.
        /// </summary>
        public static bool TryGetMatchingDevice<T>(this IDevice device, out T otherDevice) where T : IDevice
        {
            otherDevice = default;
            return device?.GetConnectionType() switch
            {
                ConnectionType.USB => DeviceLibraryHelper.TryGetDevice(StudioRuntimeUnity.WifiManager, device, out otherDevice),
                ConnectionType.WiFi => DeviceLibraryHelper.TryGetDevice(StudioRuntimeUnity.USBManager, device, out otherDevice),
                _ => throw new NotImplementedException(device.GetConnectionType().ToString())
            };
        }
        
        /// <summary>
        /// Try to get the integrated smartsuit pro device that a sgDevice is smart suit pro powered.
        /// </summary>
        public static bool TryGetIntegratedSmartsuitPro(this ISmartgloveInputDevice sgDevice,
            out ISmartsuitProDevice ssp)
        {
            return DeviceLibraryHelper.TryGetIntegratedSmartsuitPro(StudioRuntimeUnity.WifiManager, sgDevice, out ssp) ||
                   DeviceLibraryHelper.TryGetIntegratedSmartsuitPro(StudioRuntimeUnity.USBManager, sgDevice, out ssp);
        }

        /// <summary>
        /// Try to get the matching smartglove pair of the smartglove.
        /// </summary>
        public static bool TryGetMatchingSmartglovePair(this ISmartgloveInputDevice smartglove,
            out ISmartgloveDevice otherSmartglove)
        {
            return DeviceLibraryHelper.TryGetMatchingSmartglovePair(StudioRuntimeUnity.WifiManager, smartglove,
                       out otherSmartglove) ||
                   DeviceLibraryHelper.TryGetMatchingSmartglovePair(StudioRuntimeUnity.USBManager, smartglove,
                       out otherSmartglove);
        }

        /// <summary>
        /// Return True if this Newton has an invalid SmartgloveL/R pair.
        /// </summary>
        public static bool HasInvalidSmartglovesPair(this NewtonComponent newtonComponent, out ISmartgloveDevice sgLeft,
            out ISmartgloveDevice sgRight)
        {
            sgLeft = null;
            sgRight = null;
            if (!newtonComponent.TryGetPairedSmartgloveLeft(out var sgCompL, false) ||
                !newtonComponent.TryGetPairedSmartgloveRight(out var sgCompR, false))
            {
                return false;
            }

            if (!sgCompL.device.TryGetDevice(out sgLeft) ||
                !sgCompR.device.TryGetDevice(out sgRight))
            {
                return false;
            }

            return DeviceLibraryHelper.IsInvalidSmartglovesPair(sgLeft, sgRight);
        }

        /// <summary>
        /// Perform an EMF Reset for this Newton's Smartglove-L and Smartglove-R.
        /// </summary>
        public static async Task ResetEMF(this NewtonComponent newton)
        {
            var anyCompleted = false;
            if (newton.TryGetPairedSmartgloveLeft(out var sgL, true) &&
                sgL.device.TryGetDevice(out ISmartgloveDevice sgLeft))
            {
                await sgLeft.EMFReset();
                anyCompleted = true;
            }

            if (newton.TryGetPairedSmartgloveRight(out var sgR, true) &&
                sgR.device.TryGetDevice(out ISmartgloveDevice sgRight))
            {
                await sgRight.EMFReset();
                anyCompleted = true;
            }

            if (anyCompleted)
            {
                NotificationSystem.Log($"Coil Pro re-initialized for {newton.entity.name}",
                    NotificationType.Message);
            }
            else
            {
                NotificationSystem.Log($"Could not re-initialize Coil Pro for {newton.entity.name}",
                    NotificationType.Warning);
            }
        }
    } 
}
