/*
 * Reacts to device connection changes by showing onboarding panels, firmware-update prompts and
 * notifications, and by sending connection tracking. One-time flags are kept in player prefs and
 * saved at once, so an onboarding panel that was marked as shown is not opened again in later
 * sessions. Coil changes are handled separately from other live inputs, and only the wifi glove
 * device gets onboarding and notifications.
 */
using Assets.Studio2.Scripts.UI.Popups;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneDeviceChecker
    {
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public SceneDeviceChecker(IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }

        public void OnCoilProConnectionStateChanged(UICoilDevice coil)
        {
            // While clip isolation mode is on, coil connection changes are ignored entirely,
            // including onboarding and firmware prompts.
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                return;
            }

            if (coil.IsLive)
            {
                // On the first live detection with onboarding enabled, the else branch sets this
                // flag, so only later connections reach the firmware check.
                if (StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro)
                {
                    var latestCoilFirmwareVersion = InputDeviceUtilities.GetLatestCoilFirmwareVersion();
                    if (StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.HasNewFirmware(latestCoilFirmwareVersion))
                    {
                        FloatingPanel.Get<CoilProPotentialFirmwareUpdatePanel>(
                                FloatingPanelIdentity.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL)
                            .TryShowPanel(latestCoilFirmwareVersion, _mixPanelTrackingManager);

                        // The version just offered is recorded in the stored firmware check after
                        // the panel is requested.
                        StudioRuntimeUnity.playerPrefs.CoilFirmwareCheck.RegisterLatestKnownFirmware(
                            latestCoilFirmwareVersion);
                    }
                }
                else if (StudioRuntimeUnity.playerPrefs.ShowOnboardingContent)
                {
                    // The flag is saved before the panel opens, so the onboarding is marked as
                    // shown even if the panel is closed at once.
                    StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro = true;
                    StudioRuntimeUnity.playerPrefs.Save();

                    FloatingPanel.Open(FloatingPanelIdentity.COIL_PRO_ONBOARDING);
                }
            }
        }

        public void OnLiveActionConnectionStateChanged(UILiveInput liveInput, bool isLive)
        {
            if (isLive)
            {
                // Every device type is tracked when it goes live, but disconnections are not
                // tracked.
                _mixPanelTrackingManager.TrackLiveActionConnected(liveInput);
            }

            // Other device types stop here after tracking.
            if (liveInput.InputDevice == InputDevices.GLOVECAP_WIFI)
            {
                if (isLive)
                {
                    if (!StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown &&
                        StudioRuntimeUnity.playerPrefs.ShowOnboardingContent)
                    {
                        // Mark that we have shown this onboarding content, so we won't show it again
                        StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown = true;
                        StudioRuntimeUnity.playerPrefs.Save();

                        FloatingPanel.Open(FloatingPanelIdentity.ONBOARDING_GOLEM_FIRST_TIME_CONNECTED);
                    }

                    NotificationSystem.Log(InputDeviceUtilities.GetDeviceConnectionChangedMessage(liveInput, true));
                }
                else
                {
                    // Disconnection is logged with the Error notification type, while connection
                    // uses the default type.
                    NotificationSystem.Log(InputDeviceUtilities.GetDeviceConnectionChangedMessage(liveInput, false),
                        NotificationType.Error);
                }
            }
        }
    }
}
