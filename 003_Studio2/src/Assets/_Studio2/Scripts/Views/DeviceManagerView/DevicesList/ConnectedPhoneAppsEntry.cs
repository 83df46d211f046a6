/*
 * Presents one phone app device as a list entry and tracks its pairing handshake. Pairing state
 * lives in two places: isPaired on the device, and IsDevicePairing held locally. IsDevicePairing
 * is set true when the device reports a pair request received, and false when pairing succeeds or
 * is denied. Each change raises a value change so the status text and button state are re-read.
 * Initialize must supply the services before pairing, because StartPairing and the pair callbacks
 * use them. RequestPairing and Unpair are fire-and-forget wrappers that turn failures into an
 * error popup.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Remote;
using Entities.Persistence.Notifications;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedPhoneAppsEntry : SelectedListDataViewEntryWithProperty<IJalvorixGenericDevice>
    {
        public override string displayName => value.deviceName;
        
        private DeviceManagerDevicesList _devicesList;
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private IRemoteApiDeviceManager _remoteApiDeviceManager;
        private ILogger _logger;


        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            value.onDevicePaired += OnDevicePaired;
            value.onDevicePairRequestDenied += OnDevicePairRequestDenied;
            value.onDevicePairRequestReceived += OnDevicePairRequestReceived;
            value.onDeviceUnpaired += OnDeviceUnpaired;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            value.onDevicePaired -= OnDevicePaired;
            value.onDevicePairRequestDenied -= OnDevicePairRequestDenied;
            value.onDevicePairRequestReceived -= OnDevicePairRequestReceived;
            value.onDeviceUnpaired -= OnDeviceUnpaired;
        }

        /// <summary>
        /// Called by the owning manager when the entry is created. The logger is scoped to this
        /// entry type and its Unity object.
        /// </summary>
        public void Initialize(ILogger logger, IRemoteApiDeviceManager remoteApiDeviceManager, IStudioMixPanelTrackingManager mixPanelTrackingManager, DeviceManagerDevicesList devicesList)
        {
            _logger = logger.ForContext<ConnectedPhoneAppsEntry>().WithUnityContext(this);
            _remoteApiDeviceManager = remoteApiDeviceManager;
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _devicesList = devicesList;
        }

        private void OnDevicePaired(object sender, PairEventArgs e)
        {
            // Clears the waiting state before notifying, so the status message leaves the waiting
            // text.
            SetIsPairing(false);
            NotificationSystem.Log($"Face Capture app connected - {value.deviceName}", NotificationType.Success);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_ESTABLISHED);
        }

        private void OnDevicePairRequestDenied(object sender, PairEventArgs e)
        {
            SetIsPairing(false);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_REJECTED);
        }

        private void OnDevicePairRequestReceived(object sender, PairEventArgs e)
        {
            SetIsPairing(true);
        }

        /// <summary>
        /// Unpairing leaves IsDevicePairing as it is. It only raises a change so views re-read
        /// IsDevicePaired from the device.
        /// </summary>
        private void OnDeviceUnpaired(object sender, PairEventArgs e)
        {
            NotificationSystem.Log($"Face Capture app disconnected - {value.deviceName}", NotificationType.Message);
            RaiseOnValueChanged();
        }

        public void SetIsPairing(bool isPairing)
        {
            IsDevicePairing = isPairing;
            RaiseOnValueChanged();
        }

        public string GetStatusMessage()
        {
            // Pairing in progress takes precedence over the paired flag. For example,
            // IsDevicePairing true with isPaired false still yields the waiting text.
            if (IsDevicePairing)
            {
                return "Waiting for pairing response in app";
            }

            return IsDevicePaired ? "Click to unpair from app" : "Click to send paring request";
        }

        public async Task StartPairing()
        {
            // Pairing needs the signed-in user. With no login API or no user, this throws, and
            // both RequestPairing and the manager's Connect action catch the exception and show it
            // as a popup.
            if (StudioRuntimeUnity.loginAPI?.user == null)
            {
                throw new NullReferenceException("No user logged in");
            }
            
            // Sends the stored command API key and the user id to the remote device manager; the
            // id is null when the user has none. The tracking event is sent only after this await
            // completes without throwing.
            await _remoteApiDeviceManager.PairDevice(value, StudioRuntimeUnity.playerPrefs.studioSettingsOptions.commandApiKey.Value, StudioRuntimeUnity.loginAPI.user.userId?.Value);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.REMOTE_APP_CONNECTION_INITIALIZED);
        }

        public bool IsDevicePaired => value.isPaired;
        public bool IsDevicePairing { get; set; }
        public bool IsInteractable => !IsDevicePairing;
        /// <summary>
        /// The connect button shows only when the entry is neither pairing nor paired.
        /// </summary>
        public bool ShowConnectButton => !IsDevicePairing && !IsDevicePaired;
        public string StatusMessage => GetStatusMessage();

        /// <summary>
        /// Callers cannot await an async void method, so every exception from StartPairing is
        /// caught here and shown in a popup anchored to this entry's transform.
        /// </summary>
        public async void RequestPairing()
        {
            try
            {
                await StartPairing();
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_PAIR_FAILED, exception, transform);
            }
        }        
        
        /// <summary>
        /// Same fire-and-forget pattern as RequestPairing, with the unpair call made on the device
        /// itself.
        /// </summary>
        public async void Unpair()
        {            
            try
            {
                await value.UnPairDevice();
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_APP_UNPAIR_FAILED, exception, transform);
            }
        }
    }
}
