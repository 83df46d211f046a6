/*
 * Keeps a persistent alert about bad Coil Pro signal residuals in step with connected device
 * state. The constructor subscribes to WifiManager device add, remove and residual-change events,
 * and Dispose detaches the same three handlers, so each instance must be disposed. Each event and
 * each HasActiveScene assignment either shows the shared notification or re-scans all connected
 * devices. The alert is gated on there being an active scene and live coil devices; a full scan
 * removes the notification whenever the gate is closed or no connected device reports a bad
 * residual.
 */
using System;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.Views.Notifications;
using PersistenceNotifications = Entities.Persistence.Notifications;
using Assets.Studio2.Scripts.UI;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneStateChecker : IDisposable
    {
        private bool _hasActiveScene;
        private readonly CoilProHandler _coilProHandler;
        private readonly ILogger _logger;

        /// <summary>
        /// One notification instance is reused for every show. Its action opens the Coil Pro
        /// troubleshooting help article.
        /// </summary>
        readonly PersistenceNotifications.BaseNotification _badResidualNotification =
            new PersistenceNotifications.BaseNotification(
                "Bad Coil Pro signal quality on one or more devices",
                PersistenceNotifications.NotificationType.Alert,
                "Learn more",
                () => { HelpLink.OpenHelpArticle(HelpArticles.COIL_PRO_TROUBLESHOOTING); },
                true);

        /// <summary>
        /// Assigning this property re-runs the full check immediately, so clearing the active scene
        /// removes a visible warning.
        /// </summary>
        public bool HasActiveScene
        {
            get => _hasActiveScene;
            set
            {
                _hasActiveScene = value;
                CheckAnyDeviceEmfResidualState();
            }
        }

        /// <summary>
        /// Evaluated on each read, so it reflects the coil handler's live-device state at that
        /// moment.
        /// </summary>
        private bool _shouldEmfResidualWarningBeShown =>
            HasActiveScene && _coilProHandler.HasLiveCoilDevices();

        public SceneStateChecker(CoilProHandler coilProHandler)
        {
            _logger = Logger.GetLogger<SceneStateChecker>();
            _coilProHandler = coilProHandler;

            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemAdded += ConnectedDevices_onItemAdded;
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemRemoved += ConnectedDevices_onItemRemoved;
            StudioRuntimeUnity.WifiManager.onDeviceEmfResidualStateChanged += WifiManager_onDeviceEmfResidualStateChanged;
        }

        public void Dispose()
        {
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemAdded -= ConnectedDevices_onItemAdded;
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemRemoved -= ConnectedDevices_onItemRemoved;
            StudioRuntimeUnity.WifiManager.onDeviceEmfResidualStateChanged -= WifiManager_onDeviceEmfResidualStateChanged;
        }

        private void ConnectedDevices_onItemAdded(object sender, IWiFiDevice e)
        {
            OnWifiDeviceChanged(e);
        }

        private void ConnectedDevices_onItemRemoved(object sender, IWiFiDevice e)
        {
            // A removed device is not passed on, which forces a full scan of the remaining
            // devices; a device that has left cannot keep the warning up.
            OnWifiDeviceChanged();
        }

        private void WifiManager_onDeviceEmfResidualStateChanged(object sender, IWiFiDevice e)
        {
            OnWifiDeviceChanged(e);
        }

        /// <summary>
        /// A device already known to be bad is shown directly, skipping the scan. Any other case
        /// runs the full scan, which can also remove the notification. For example, when a device
        /// reports a recovered residual and no other connected device is bad, the scan removes the
        /// warning.
        /// </summary>
        private void OnWifiDeviceChanged(IWiFiDevice device = null)
        {
            if (device != null && device.HasBadEmfResidualState)
            {
                ShowBadEmfResidualState();
            }
            else
            {
                CheckAnyDeviceEmfResidualState();
            }
        }

        public void CheckAnyDeviceEmfResidualState()
        {
            if (_shouldEmfResidualWarningBeShown &&
                StudioRuntimeUnity.WifiManager.ConnectedDevices.Exists(x => x.HasBadEmfResidualState))
            {
                ShowBadEmfResidualState();
            }
            else
            {
                NotificationPanelManager.TryRemovePersistentNotification(PersistentNotifications.BAD_EMF_RESIDUAL_STATE);
            }
        }

        /// <summary>
        /// When the gate is closed this method does nothing, so it never removes a notification;
        /// only CheckAnyDeviceEmfResidualState does that.
        /// </summary>
        private void ShowBadEmfResidualState()
        {
            if (_shouldEmfResidualWarningBeShown)
            {
                NotificationPanelManager.TryShowPersistentNotification(
                    PersistentNotifications.BAD_EMF_RESIDUAL_STATE, _badResidualNotification);
            }
        }
    }
}
