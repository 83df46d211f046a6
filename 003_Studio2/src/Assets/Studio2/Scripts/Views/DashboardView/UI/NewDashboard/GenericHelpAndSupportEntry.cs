/*
 * Backs one entry of the help and support panel. Each public action opens an article, panel or
 * folder, toggles Wi-Fi device recording or copies the build version. It then reports the chosen
 * entry to Mixpanel and runs the callback given at initialization. Initialize must run before any
 * action, because it supplies the tracker and the callback. It also subscribes to the connected
 * Wi-Fi device list so the recording label refreshes as devices come and go, and Dispose removes
 * those handlers.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using DeviceLibrary.Interfaces;
using Entities.Persistence.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Studio2.Scripts.UI;
using Object = UnityEngine.Object;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    [RequireComponent(typeof(Assets.Studio2.Scripts.UI.MultiImageButton.MultiImageButton))]
    public class GenericHelpAndSupportEntry : SerializedPropertyBase, IDisposable
    {
        /// <summary>
        /// Article opened by OpenHelpArticle; its Mixpanel form is also the tracked event name.
        /// </summary>
        [SerializeField] private HelpArticles _helpArticle;
        
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private Action _onEntrySelectedAction;

        public void Initialize(IStudioMixPanelTrackingManager mixPanelTrackingManager, Action onEntrySelectedAction)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;
            _onEntrySelectedAction = onEntrySelectedAction;
            
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemAdded += ConnectedDevices_onItemAdded;
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemRemoved += ConnectedDevices_onItemRemoved;
        }

        public void Dispose()
        {
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemAdded -= ConnectedDevices_onItemAdded;
            StudioRuntimeUnity.WifiManager.ConnectedDevices.onItemRemoved -= ConnectedDevices_onItemRemoved;
        }

        private void ConnectedDevices_onItemRemoved(object sender, IWiFiDevice e)
        {
            RaiseOnValueChanged();
        }

        private void ConnectedDevices_onItemAdded(object sender, IWiFiDevice e)
        {
            RaiseOnValueChanged();
        }

        public void OnPanelOpen()
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Shared tail of every action: track the event name, run the owner's callback, then
        /// refresh the bindings.
        /// </summary>
        private void OnEntrySelected(string eventName)
        {
            _mixPanelTrackingManager.TrackHeaderHelpSupportPanelButtonClicked(eventName);
            _onEntrySelectedAction.Invoke();
            RaiseOnValueChanged();
        }
        
        public string SceneIDLabel => $"Scene ID: {StudioRuntimeUnity.sceneManager.activeSceneId}";

        public string BuildVersionText => BuildVersionFileReader.EnvironmentVersion;
        
        /// <summary>
        /// Stopping comes first: while recording is on, the label offers to stop even with no
        /// devices. Otherwise it depends on the connected device count, so zero devices gives the
        /// no-devices text and one or more gives the start text.
        /// </summary>
        public string DriverRecordingText
        {
            get
            {
                if (IsDriverRecordingEnabled)
                {
                    return "Stop Wi-Fi device recording";
                }
                return CanEnableDriverRecording ? 
                    "Start Wi-Fi device recording" : 
                    "No Wi-Fi devices to record";
            }
        }

        public bool IsDriverRecordingEnabled => StudioRuntimeUnity.IsDriverRecordingEnabled();

        public bool CanEnableDriverRecording => StudioRuntimeUnity.WifiManager.ConnectedDevices.Count > 0;
        
        public void OpenHelpArticle()
        {
            HelpLink.OpenHelpArticle(_helpArticle);
            OnEntrySelected(_helpArticle.ToMixpanelFormat());
        }

        public void ToggleDriverRecording()
        {
            StudioRuntimeUnity.ToggleDriverRecordingEnabled();
            OnEntrySelected("enable_driver_recording");
        }
        
        public void OpenLogFilesFolder()
        {
            StudioRuntimeUnity.OpenStudioLogFilesFolder();
            OnEntrySelected("log_files");
        }
        
        public void OpenWhatsNewPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.WHATS_NEW_PANEL);
            OnEntrySelected("whats_new");
        }
        
        public void OpenKeyboardShortcutsPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.KEYBOARD_SHORTCUTS_PANEL);
            OnEntrySelected("keyboard_shortcuts");
        }
        
        public void OpenAboutPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.ABOUT_PANEL);
            OnEntrySelected("about");
        }
        
        public void CopyBuildVersionToClipboard()
        {
            // The copied text is the same EnvironmentVersion string that BuildVersionText shows.
            GUIUtility.systemCopyBuffer = BuildVersionText;
            NotificationSystem.Log("Build version copied to clipboard");
            OnEntrySelected("studio_version");
        }
    }
}
