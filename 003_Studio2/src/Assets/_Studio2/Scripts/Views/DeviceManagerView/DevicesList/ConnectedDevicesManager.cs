/*
 * Shows the connected USB and Wi-Fi devices from the runtime's shared collection. When an entry is
 * selected, the device manager panel opens for that device and the devices list panel closes.
 * Entry creation and destruction both go through OnConnectedDevicesChanged, which raises
 * onValueChanged. On removal it first asks the device manager to close a panel showing that
 * device, and it skips devices that are in a firmware update. USB device errors become an error
 * popup posted through RunOnMainThread. Both panels are looked up lazily through FloatingPanel.Get
 * and cached.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using DeviceLibrary.Interfaces;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedDevicesManager : SelectListEntryGenericInstancer<ConnectedDevicesEntry>, ISerializedProperty
    {
        public event EventHandler onValueChanged;
        
        private DeviceManagerFloatingPanel _mDeviceManager;
        private DeviceManagerDevicesList _mDevicesList;

        /// <summary>
        /// Looked up on first use and cached. If the lookup returns null, the field stays null and
        /// the next access tries again.
        /// </summary>
        private DeviceManagerFloatingPanel _deviceManager
        {
            get
            {
                if (_mDeviceManager == null)
                    _mDeviceManager = FloatingPanel.Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
                return _mDeviceManager;
            }
        }

        private DeviceManagerDevicesList _devicesList
        {
            get
            {
                if (_mDevicesList == null)
                    _mDevicesList = FloatingPanel.Get<DeviceManagerDevicesList>(FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);
                return _mDevicesList;
            }
        }
        
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ConnectedDevicesManager>().WithUnityContext(this);
            // Binds the instancer to the shared USB and Wi-Fi device collection, from which the
            // entries are produced.
            SetDataSource(StudioRuntimeUnity.UsbAndWifiDevices);
            // Subscribed here and removed in OnDestroy, so a destroyed manager receives no
            // callbacks from the shared USB manager.
            StudioRuntimeUnity.USBManager.onDeviceError += UsbManager_onDeviceError;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioRuntimeUnity.USBManager.onDeviceError -= UsbManager_onDeviceError;
        }
        
        private void UsbManager_onDeviceError(object sender, string errorMessage)
        {
            // The popup is created inside RunOnMainThread, so this handler does not touch the UI
            // on the thread that raised the error.
            AsyncThread.RunOnMainThread(() =>
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_USB_ERROR, new Exception(errorMessage));
            });            
        }
        
        private void Entry_onDeviceSelected(object sender, IDevice e)
        {
            // Opens the device manager for the chosen device first, then closes the list panel it
            // was picked from.
            _deviceManager.SetDeviceAndOpen(e);
            _devicesList.CloseFloatingPanel();
        }

        public bool HasDevices => base.HasVisibleEntries();

        public void RaiseOnValueChanged()
        {            
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnEntryToBeCreated(ConnectedDevicesEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onDeviceSelected += Entry_onDeviceSelected;
            // An added device never causes a panel close. It only raises onValueChanged, unless
            // its firmware is updating.
            OnConnectedDevicesChanged(entry.value, true);
        }

        protected override void OnEntryToBeDestroyed(ConnectedDevicesEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onDeviceSelected -= Entry_onDeviceSelected;
            OnConnectedDevicesChanged(entry.value, deviceAdded: false);
        }

        /// <summary>
        /// Example: a device that disappears during a firmware update returns early, so its open
        /// panel stays and no change event is raised. Otherwise a removal tries to close that
        /// device's panel before notifying.
        /// </summary>
        private void OnConnectedDevicesChanged(IDevice deviceChanged, bool deviceAdded)
        {
            if (deviceChanged.IsUpdatingFirmware)
                return;

            if (!deviceAdded && _deviceManager != null)
                _deviceManager.TryClosePanel(deviceChanged);
            
            RaiseOnValueChanged();
        }
                
        GameObject ISerializedProperty.gameObject => gameObject;
    }
}
