/*
 * Backs the device manager's info panel for the selected device. It exposes read-only state for
 * the view to bind to: rename tooltip, boost mode support and state, name colour, and whether
 * controls are enabled. It also offers two async actions, toggling boost mode and renaming.
 * Selecting or resetting a device recomputes the derived flags and raises the change notification.
 * Each action sets a busy flag before awaiting the device and clears it in finally, so the view
 * locks and then unlocks its control. Failures are shown in the error popup and are not rethrown.
 */
using System;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using DeviceLibrary;
using Assets.Studio2.Scripts.UI;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerInfoPanel : DeviceManagerBasePanel
    {
        [SerializeField] private HelpLink _helpLinkContainer;

        /// <summary>
        /// True only while SetBoostMode is being awaited; IsBoostModeToggleable reads it to stop a
        /// second toggle starting before the first ends.
        /// </summary>
        private bool _isBoostModeBeingToggled;

        public override void SetSelectedDevice(IUSBDevice usbDevice, IWiFiDevice wifiDevice)
        {
            base.SetSelectedDevice(usbDevice, wifiDevice);

            // Set after the base call and from the device it received; true only when IsUSBDevice
            // holds and the input device is CoilProUSB.
            IsCoilProUSB = IsUSBDevice && SelectedDevice.GetInputDevice(true) == InputDevices.CoilProUSB;
            _helpLinkContainer.SetHelpArticle(GetHelpArticle());

            // Tells the bound view to re-read every getter, including the help link's new article.
            RaiseOnValueChanged();
        }

        public override void ResetPanel()
        {
            base.ResetPanel();
            
            IsSettingDeviceName = false;
            IsCoilProUSB = false;

            RaiseOnValueChanged();
        }

        private void IsDeviceNameBeingSet(bool beingSet)
        {
            IsSettingDeviceName = beingSet;
            RaiseOnValueChanged();
        }
        
        private void IsBoostModeBeingToggled(bool beingToggled)
        {
            _isBoostModeBeingToggled = beingToggled;
            RaiseOnValueChanged();
        }

        private HelpArticles GetHelpArticle()
        {
            // With no device selected the null-conditional yields null, which matches no case and
            // falls to the general guides article.
            switch (SelectedDevice?.GetInputDevice(true))
            {
                case InputDevices.SmartsuitPro:
                case InputDevices.SmartsuitProUsb:
                    return HelpArticles.GETTING_STARTED_SMARTSUITPRO;
                case InputDevices.SmartgloveLight:
                case InputDevices.SmartgloveDark:
                case InputDevices.SmartgloveUsb:
                    return HelpArticles.GETTING_STARTED_SMARTGLOVES;
                case InputDevices.SmartsuitProGloveReady:
                    return HelpArticles.GETTING_STARTED_SMARTSUITPRO_GLOVEREADY;
                case InputDevices.CoilProUSB:
                    return HelpArticles.COIL_PRO_SETUP_GUIDE;
                default:
                    return HelpArticles.JALVORIX_STUDIO_GUIDES;
            }
        }

        #region Getters

        public string DeviceRenameTooltip
        {
            get => IsRenamable ? "" : "Device does not support custom user-configured naming.";
        }

        /// <summary>
        /// The property pattern gives false both when no Wi-Fi device is selected and when it is
        /// not a Smartsuit Pro.
        /// </summary>
        public bool HasDeviceBoostMode => SelectedWifiDevice is ISmartsuitProDevice { SupportsBoostMode: true };

        public bool IsBoostModeEnabled => SelectedWifiDevice is ISmartsuitProDevice { IsBoostModeEnabled: true };

        /// <summary>
        /// Disabled while the UI context blocks actions or a toggle is still in flight.
        /// </summary>
        public bool IsBoostModeToggleable => !StudioUIManager.uiContextManager.BlockActionInStates() &&
                                             !_isBoostModeBeingToggled;
        
        public bool CanDeviceNameBeChanged => IsRenamable && !IsSettingDeviceName;

        public bool IsSettingDeviceName { get; private set; }
        
        public bool IsCoilProUSB { get; private set; }

        public Color DeviceNameColor =>
            StudioColorManager.GetColor(IsSettingDeviceName
                ? UIColorTags.TEXT_FIELD_SAVING_SETTING
                : UIColorTags.TEXT_FIELD_SAVE_SETTING);

        #endregion

        #region Setters

        /// <summary>
        /// Being async void, callers cannot observe failures, so every exception is caught here and
        /// reported through the popup.
        /// </summary>
        public async void ToggleBoostMode()
        {
            try
            {
                if (SelectedWifiDevice is not ISmartsuitProDevice deviceAsBoostMode)
                {
                    throw new InvalidOperationException(
                        $"Cannot toggle boost mode for a device of type {SelectedDevice.GetType()}");
                }
                
                IsBoostModeBeingToggled(true);
                
                // The requested state is the inverse of IsBoostModeEnabled as read before the
                // await; for example, enabled true sends false.
                await deviceAsBoostMode.SetBoostMode(!IsBoostModeEnabled, MixPanelTrackingManager);
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, exception, transform);
            }
            finally
            {
                // Also runs when the type check threw before the flag was set; clearing it again
                // then changes nothing.
                IsBoostModeBeingToggled(false);
            }
        }

        public async void SetDeviceLongName(string newName)
        {
            // An unchanged name skips the device call and never enters the saving state.
            if (newName == DeviceLongName) return;
            
            try
            {
                IsDeviceNameBeingSet(true);
                await SelectedDevice.RenameDevice(newName, MixPanelTrackingManager);
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_RENAME_FAILED, e, transform);
            }
            finally
            {
                // Restores the save colour and lets CanDeviceNameBeChanged report true again if
                // the device is renamable.
                IsDeviceNameBeingSet(false);
            }
        }

        #endregion
    }
}
