/*
 * Exposes the stored studio settings to bound controls and writes them back. Each getter reads the
 * current options from playerPrefs, and ports and the measurement metric are given as text. Each
 * setter goes through Change, which stores the value, persists it, reports it to the tracking
 * manager and refreshes the controls. The reset methods write defaults and then refresh. Opening
 * the panel also refreshes, so values changed elsewhere show up.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    /// <summary>
    /// The studio settings, opened from the header: its controls are bound to the prefs' settings. A changed value is
    /// saved at once and read by the program where it is used (the Command API port at the next start); one setting,
    /// all of them or the onboarding are reset to their defaults.
    /// </summary>
    public class StudioSettingsFloatingPanel : FloatingPanelSerializedProperty
    {
        /// <summary>
        /// This field is filled by StudioInject for its key. Every setter uses it through Change,
        /// so it has to be set before any value is changed.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.STUDIO_SETTINGS_PANEL;

        /// <summary>
        /// Read anew on each access with no cached copy, so the getters always reflect whatever
        /// options object playerPrefs holds now.
        /// </summary>
        private static StudioSettingsOptions Settings => StudioRuntimeUnity.playerPrefs.studioSettingsOptions;

        public float UserScale => Settings.userScale;
        public float CalibrationCountdown => Settings.calibrationCountdown;
        public float RecordingCountdown => Settings.recordingCountdown;
        public bool IsEnterIsolationModeAfterRecordingEnabled => Settings.isEnterIsolationModeAfterRecordingEnabled;
        public bool ReInitializeCoilProOnCalibration => Settings.ReInitializeCoilProOnCalibration;
        public string CommandApiKey => Settings.commandApiKey;
        /// <summary>
        /// Port values are returned as plain integer text for text fields, and the setters parse
        /// that text back.
        /// </summary>
        public string CommandApiPort => Settings.commandApiPort.Value.ToString();
        public string SensorHubListenPort => Settings.sensorHubListenPort.Value.ToString();
        public bool IsAutoPairConnectedDevicesEnabled => Settings.IsAutoPairConnectedDevicesEnabled;
        public bool IsAmbientOcclusionEnabled => Settings.isAmbientOcclusionEnabled;
        public bool IsMeshOutlineEnabled => Settings.IsMeshOutlineEnabled;
        public bool IsSoundEnabled => Settings.isSoundEnabled;
        public bool IsSendUDPTriggerMessagesEnabled => Settings.IsSendUDPTriggerMessagesEnabled;
        public bool IsReceiveUDPTriggerMessagesEnabled => Settings.IsReceiveUDPTriggerMessagesEnabled;
        public string UDPTriggerMessagesPort => Settings.UDPTriggerMessagesPort.Value.ToString();
        public bool IsUserFeedbackEnabled => Settings.IsUserFeedbackEnabled;
        public string MeasurementMetric => Settings.MeasurementMetric.Value.ToString();
        public bool IsOnboardingContentEnabled => Settings.IsOnboardingContentEnabled;
        /// <summary>
        /// Worked out on each read, so it follows every set and reset without being stored.
        /// </summary>
        public bool AreDefaultSettings => Settings.AreDefaultSettings();
        public bool IsAnyOnboardingValueSet => StudioRuntimeUnity.playerPrefs.IsAnyOnboardingValueSet;

        /// <summary>
        /// Each setter passes the live EventVariable together with the enum that names the setting
        /// for tracking.
        /// </summary>
        public void SetUserScale(float scale) => Change(StudioSettingsEnum.UI_SCALE, Settings.userScale, scale);
        public void SetCalibrationCountdown(float seconds) => Change(StudioSettingsEnum.CALIBRATION_COUNTDOWN, Settings.calibrationCountdown, seconds);
        public void SetRecordingCountdown(float seconds) => Change(StudioSettingsEnum.RECORDING_COUNTDOWN, Settings.recordingCountdown, seconds);
        public void SetIsEnterIsolationModeAfterRecordingEnabled(bool isEnabled) => Change(StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE, Settings.isEnterIsolationModeAfterRecordingEnabled, isEnabled);
        public void SetReInitializeCoilProOnCalibration(bool isEnabled) => Change(StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION, Settings.ReInitializeCoilProOnCalibration, isEnabled);
        public void SetCommandApiKey(string key) => Change(StudioSettingsEnum.COMMAND_API_KEY, Settings.commandApiKey, key);
        /// <summary>
        /// int.Parse throws FormatException on text such as "80a" and OverflowException past the
        /// int range. In either case Change is not reached, so nothing is saved or tracked.
        /// </summary>
        public void SetCommandApiPort(string port) => Change(StudioSettingsEnum.COMMAND_API_PORT, Settings.commandApiPort, int.Parse(port));
        public void SetSensorHubListenPort(string port) => Change(StudioSettingsEnum.SENSOR_HUB_PORT, Settings.sensorHubListenPort, int.Parse(port));
        public void SetIsAutoPairConnectedDevicesEnabled(bool isEnabled) => Change(StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES, Settings.IsAutoPairConnectedDevicesEnabled, isEnabled);
        public void SetIsAmbientOcclusionEnabled(bool isEnabled) => Change(StudioSettingsEnum.AMBIENT_OCCLUSION, Settings.isAmbientOcclusionEnabled, isEnabled);
        public void SetIsMeshOutlineEnabled(bool isEnabled) => Change(StudioSettingsEnum.MESH_OUTLINE, Settings.IsMeshOutlineEnabled, isEnabled);
        public void SetIsSoundEnabled(bool isEnabled) => Change(StudioSettingsEnum.SOUND_ENABLED, Settings.isSoundEnabled, isEnabled);
        public void SetIsSendUDPTriggerMessagesEnabled(bool isEnabled) => Change(StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES, Settings.IsSendUDPTriggerMessagesEnabled, isEnabled);
        public void SetIsReceiveUDPTriggerMessagesEnabled(bool isEnabled) => Change(StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES, Settings.IsReceiveUDPTriggerMessagesEnabled, isEnabled);
        public void SetUDPTriggerMessagesPort(string port) => Change(StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT, Settings.UDPTriggerMessagesPort, int.Parse(port));
        public void SetIsUserFeedbackEnabled(bool isEnabled) => Change(StudioSettingsEnum.USER_FEEDBACK_ENABLED, Settings.IsUserFeedbackEnabled, isEnabled);
        /// <summary>
        /// The getter shows the chosen metric by its enum name.
        /// </summary>
        public void SetMeasurementMetric(UiUtilities.MeasurementMetrics metric) => Change(StudioSettingsEnum.MEASUREMENT_METRIC, Settings.MeasurementMetric, metric);
        public void SetIsOnboardingContentEnabled(bool isEnabled) => Change(StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED, Settings.IsOnboardingContentEnabled, isEnabled);

        public void ResetSettingToDefault(StudioSettingsEnum setting)
        {
            Settings.ResetSettingToDefault(setting);
            // Saved right away, so the reset persists.
            Settings.SaveStudioSettings();
            RaiseOnValueChanged();
        }

        public void ResetAllSettingsToDefault()
        {
            Settings.ResetAllSettingsToDefault();
            RaiseOnValueChanged();
        }

        public void ResetOnboardingValues()
        {
            // Onboarding values are kept on playerPrefs itself rather than in the studio settings
            // options, and IsAnyOnboardingValueSet reads them from there.
            StudioRuntimeUnity.playerPrefs.ResetOnboardingValues();
            RaiseOnValueChanged();
        }

        protected override void OnPanelOpen()
        {
            // The base open runs first, then the refresh makes the controls re-read every value
            // each time the panel opens.
            base.OnPanelOpen();
            RaiseOnValueChanged();
        }

        private void Change<T>(StudioSettingsEnum setting, EventVariable<T> variable, T value)
        {
            // There is no equality check, so setting the current value again still saves, tracks
            // and refreshes.
            variable.Value = value;
            Settings.SaveStudioSettings();
            // The tracked text is value.ToString(): for SetCommandApiPort("8080") it is "8080",
            // and for a bool true it is "True".
            _mixPanelTrackingManager.TrackSettingChanged(setting, value.ToString());
            RaiseOnValueChanged();
        }
    }
}
