/*
 * A popup floating panel registered under the devices-list identity, which the device views fetch
 * through FloatingPanel.Get. Each time it opens, it runs the base open logic and then sends a
 * devices-list-opened tracking event.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class DeviceManagerDevicesList : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.DEVICES_LIST_OPENED);
        }
    }
}
