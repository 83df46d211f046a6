/*
 * Opens a floating popup about a possible firmware update, at most once per instance of this
 * panel. The first call sets the flag, builds the version text, sends a tracking event, opens the
 * panel and notifies listeners; later calls return at once.
 */
using DeviceLibrary.Models;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class CoilProPotentialFirmwareUpdatePanel : PopupFloatingPanelSerializedProperty
    {
        private bool _shownThisSession;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL;

        public string LatestFirmwareVersionText { get; private set; }

        public void TryShowPanel(FirmwareVersion latestVersion, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            if (_shownThisSession)
            {
                return;
            }

            _shownThisSession = true;

            LatestFirmwareVersionText = $"Latest firmware: v{latestVersion}";

            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL_SHOWN);

            OpenFloatingPanel();

            RaiseOnValueChanged();
        }
    }
}
