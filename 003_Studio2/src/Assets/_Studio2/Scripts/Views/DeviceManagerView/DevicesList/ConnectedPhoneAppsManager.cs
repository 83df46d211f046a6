/*
 * Keeps a local list of phone app devices in step with the remote API device manager and shows one
 * entry per device. Devices arrive from connect and disconnect events subscribed in Awake, plus a
 * snapshot pulled in Start. The add and remove helpers skip duplicates and absent devices. Each
 * new entry receives the injected services, and every entry change recomputes HasPhones and raises
 * onValueChanged. When a signed-in user sees an unpaired device appear, a notification offers a
 * Connect action that starts pairing. On destroy, paired entries are asked to unpair before the
 * event handlers are removed.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Remote;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.Login;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedPhoneAppsManager : SelectListEntryGenericInstancer<ConnectedPhoneAppsEntry>, ISerializedProperty
    {
        /// <summary>
        /// Bound as the instancer's data source in Awake. It is changed only through
        /// TryAddDeviceToList and TryRemoveDeviceFromList.
        /// </summary>
        private readonly EventList<IJalvorixGenericDevice> _devices = new EventList<IJalvorixGenericDevice>();
        
        /// <summary>
        /// These services are read from Awake onward, so they must be populated before Awake runs.
        /// </summary>
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;    
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [StudioInject(StudioInjectionKey.IRemoteApiDeviceManager)] 
        private readonly IRemoteApiDeviceManager _remoteApiDeviceManager;
        
        public event EventHandler onValueChanged;

        private DeviceManagerDevicesList _mDevicesList;

        private DeviceManagerDevicesList _devicesList
        {
            get
            {
                if (_mDevicesList == null)
                    _mDevicesList = FloatingPanel.Get<DeviceManagerDevicesList>(FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);
                return _mDevicesList;
            }
        }
        
        /// <summary>
        /// Recomputed from the visible entries whenever an entry is created or destroyed.
        /// </summary>
        public bool HasPhones { get; private set; }

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ConnectedPhoneAppsManager>().WithUnityContext(this);
            SetDataSource(_devices);
            _remoteApiDeviceManager.onDeviceConnected += RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected += RemoteApiDeviceManager_onDeviceDisconnected;
        }

        /// <summary>
        /// Pulls the devices the remote manager already holds, alongside the connect events
        /// subscribed in Awake. TryAddDeviceToList ignores any device already added by an event.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            foreach (var device in _remoteApiDeviceManager.GetDevices())
            {
                TryAddDeviceToList(device);
            }
        }

        protected override void OnDestroy()
        {
            // Unpair is async void, so these calls are started but not awaited before teardown
            // continues.
            foreach (ConnectedPhoneAppsEntry entry in entries)
            {
                if (entry.IsDevicePaired)
                {
                    entry.Unpair();
                }
            }

            _remoteApiDeviceManager.onDeviceConnected -= RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected -= RemoteApiDeviceManager_onDeviceDisconnected;
        }
        
        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnEntryToBeCreated(ConnectedPhoneAppsEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // Initialize runs before OnConnectedPhoneAppsChanged, whose Connect action calls
            // StartPairing on this entry and needs the services set.
            entry.Initialize(_logger, _remoteApiDeviceManager, _mixPanelTrackingManager, _devicesList);
            OnConnectedPhoneAppsChanged(entry, true);
        }

        protected override void OnEntryToBeDestroyed(ConnectedPhoneAppsEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            OnConnectedPhoneAppsChanged(entry, false);
        }
        
        private void RemoteApiDeviceManager_onDeviceConnected(object sender, DeviceConnectionUpdateArgs e)
        {
            TryAddDeviceToList(e.Device);
        }

        private void RemoteApiDeviceManager_onDeviceDisconnected(object sender, DeviceConnectionUpdateArgs e)
        {
            bool wasRemoved = TryRemoveDeviceFromList(e.Device);
            // A notification appears only if this list held the device and it was paired. An
            // unpaired or unknown device disconnects silently.
            if (wasRemoved && e.WasPaired)
            {
                NotificationSystem.Log($"Face Capture app disconnected - {e.DeviceName}", NotificationType.Message);
            }
        }
        
        /// <summary>
        /// Returns false with no change when the device is already listed, for example a device
        /// reported by both the Start snapshot and a connect event.
        /// </summary>
        private bool TryAddDeviceToList(IJalvorixGenericDevice device)
        {
            if (!_devices.Contains(device))
            {
                _devices.Add(device);
                return true;
            }

            return false;
        }
        
        private bool TryRemoveDeviceFromList(IJalvorixGenericDevice device)
        {
            if (!_devices.Contains(device))
            {
                return false;
            }
            
            _devices.Remove(device);
            return true;
        }

        private void OnConnectedPhoneAppsChanged(ConnectedPhoneAppsEntry entry, bool deviceAdded)
        {
            // Updated before the event is raised below, so onValueChanged listeners read the new
            // value.
            HasPhones = base.HasVisibleEntries();
            // Example: signed in, device added, not paired gives a notification with Connect. A
            // removal, or a device that is already paired, only refreshes HasPhones and raises the
            // event.
            if (_loginAPI.isSignedIn && deviceAdded && !entry.value.isPaired)
            {
                NotificationSystem.Log($"Face Capture app detected - {entry.value.deviceName}", 
                    NotificationType.Message, 
                    "Connect", 
                    async () =>
                    {
                        try
                        {
                            // Exceptions from StartPairing, including the no-user case, are shown
                            // as a popup anchored to the manager's transform.
                            await entry.StartPairing();
                        }
                        catch (Exception exception)
                        {
                            ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_PAIR_FAILED, exception, transform);
                        }
                    });
            }
            RaiseOnValueChanged();
        }
        
        GameObject ISerializedProperty.gameObject => gameObject;
    }
}
