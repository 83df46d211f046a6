/*
 * Carries studio settings as plain serializable properties whose initializers supply the defaults
 * a fresh instance starts with. UpdateDto overwrites every property from a StudioSettingsOptions
 * instance, converting each source member with an explicit cast to the DTO's own type, so after
 * the call the DTO mirrors that instance's current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.Managers
{
    [Serializable]
    public class StudioSettingsOptionsDTO
    {
        public float userScale { get; set; } = 1.0f;
        public bool isSoundEnabled { get; set; } = true;
        public bool IsUserFeedbackEnabled { get; set; } = true;
        public bool IsOnboardingContentEnabled { get; set; } = true;
        /// <summary>
        /// No initializer, so a new instance holds the enum's zero value until UpdateDto runs.
        /// </summary>
        public UiUtilities.MeasurementMetrics MeasurementMetric { get; set; }
        public float calibrationCountdown { get; set; } = 3.0f;
        /// <summary>
        /// Unlike calibrationCountdown, which starts at 3, this starts at 0 because it has no
        /// initializer; the send and receive trigger flags below likewise start false.
        /// </summary>
        public float recordingCountdown { get; set; }
        public bool isEnterIsolationModeAfterRecordingEnabled { get; set; } = true;
        public bool isAmbientOcclusionEnabled { get; set; } = true;
        public bool IsMeshOutlineEnabled { get; set; } = true;
        public int sensorHubListenPort { get; set; } = 14041;
        /// <summary>
        /// The private setter means outside code cannot swap the list; UpdateDto replaces it with a
        /// new list built by ToList, so later changes to the source collection do not show up here.
        /// </summary>
        public List<int> sonyGolemListenPorts { get; private set; } = new List<int>();
        public int commandApiPort { get; set; } = 14053;
        public string commandApiKey { get; set; } = "1234";

        public int UDPTriggerMessagesPort { get; set; } = 14047;
        public bool IsSendUDPTriggerMessagesEnabled { get; set; }
        public bool IsReceiveUDPTriggerMessagesEnabled { get; set; }
        public bool IsAutoPairConnectedDevicesEnabled { get; set; } = true;
        public bool ReInitializeCoilProOnCalibration { get; set; } = true;

        /// <summary>
        /// Assigns properties one at a time with no checks, so a null argument throws
        /// NullReferenceException at the first read and leaves the DTO untouched, while an
        /// exception partway through leaves earlier properties already overwritten.
        /// </summary>
        public void UpdateDto(StudioSettingsOptions studioSettingsOptions)
        {
            userScale = (float)studioSettingsOptions.userScale;
            isSoundEnabled = (bool)studioSettingsOptions.isSoundEnabled;
            IsUserFeedbackEnabled = (bool)studioSettingsOptions.IsUserFeedbackEnabled;
            IsOnboardingContentEnabled = (bool)studioSettingsOptions.IsOnboardingContentEnabled;
            MeasurementMetric = (UiUtilities.MeasurementMetrics)studioSettingsOptions.MeasurementMetric;
            calibrationCountdown = (float)studioSettingsOptions.calibrationCountdown;
            recordingCountdown = (float)studioSettingsOptions.recordingCountdown;
            isEnterIsolationModeAfterRecordingEnabled = (bool)studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled;
            isAmbientOcclusionEnabled = (bool)studioSettingsOptions.isAmbientOcclusionEnabled;
            IsMeshOutlineEnabled = (bool)studioSettingsOptions.IsMeshOutlineEnabled;
            IsAutoPairConnectedDevicesEnabled = (bool)studioSettingsOptions.IsAutoPairConnectedDevicesEnabled;
            ReInitializeCoilProOnCalibration = (bool)studioSettingsOptions.ReInitializeCoilProOnCalibration;
            sensorHubListenPort = (int)studioSettingsOptions.sensorHubListenPort;
            sonyGolemListenPorts = studioSettingsOptions.sonyGolemListenPorts.ToList();
            commandApiPort = (int)studioSettingsOptions.commandApiPort;
            commandApiKey = (string)studioSettingsOptions.commandApiKey;
            IsSendUDPTriggerMessagesEnabled = (bool)studioSettingsOptions.IsSendUDPTriggerMessagesEnabled;
            IsReceiveUDPTriggerMessagesEnabled = (bool)studioSettingsOptions.IsReceiveUDPTriggerMessagesEnabled;
            UDPTriggerMessagesPort = (int)studioSettingsOptions.UDPTriggerMessagesPort;

        }
    }
}
