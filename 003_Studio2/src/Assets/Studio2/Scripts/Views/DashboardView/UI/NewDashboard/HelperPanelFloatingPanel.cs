/*
 * Floating panel that hosts the help and support entries. On Awake each entry gets the tracker and
 * the panel's close method, so picking any entry closes the panel. On destroy each entry is
 * disposed, which drops its Wi-Fi device subscriptions.
 */
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class HelperPanelFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private List<GenericHelpAndSupportEntry> helpAndSupportEntries =
            new List<GenericHelpAndSupportEntry>();

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DASHBOARD_HELPER_PANEL;
        
        protected override void Awake()
        {
            base.Awake();

            foreach (var entry in helpAndSupportEntries)
            {
                entry.Initialize(_mixPanelTrackingManager, base.CloseFloatingPanel);
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            foreach (var entry in helpAndSupportEntries)
            {
                entry.Dispose();
            }
        }

        /// <summary>
        /// Opening refreshes every entry's bindings, so labels such as the recording text are
        /// current, and then logs the panel-opened event.
        /// </summary>
        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            foreach (var entry in helpAndSupportEntries)
            {
                entry.OnPanelOpen();
            }
            
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.HELP_AND_SUPPORT_OPENED);
        }
    }
}
