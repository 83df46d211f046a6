/*
 * Holds the program's persisted user preferences, plus a small aggregate of world counts.
 * StudioPlayerPrefs.LoadFromFile reads one JSON file from the persistent data path. It then
 * rebuilds the live StudioSettingsOptions from the serialized DTO, points that object's Save
 * callback back at the owning prefs, and writes the file once. Save copies the live settings into
 * the DTO before it serializes the whole object, so settings reach disk only through that step.
 * The nested option classes (sorting, firmware check, rating) change their own state and then call
 * Save on the global StudioRuntimeUnity.playerPrefs instance. MixpanelWorldData stands apart: it
 * adds up counts and turns them into a keyed dictionary or into readable text.
 */
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.DashboardView.UI;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using DeviceLibrary.Models;
using Entities;
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper.IO;
using Entities.Exporters;
using EntitiesExporters.Importers.FBX;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.DashboardView.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using IgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using StudioRuntimes.LiveStreaming;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Running totals of actor, character and device counts, which can be summed across several
    /// sources with Add.
    /// </summary>
    public class MixpanelWorldData
    {
        public int ActorsCount;
        public int CharactersCount;
        public int CoilActorsCount;

        /// <summary>
        /// Counts keyed by a device string and by a device type string; both start empty and are
        /// filled through Add or by direct writes.
        /// </summary>
        public Dictionary<string, int> DeviceCount = new();
        public Dictionary<string, int> DeviceTypeCount = new();

        /// <summary>
        /// Adds the three scalar counts from data into this instance and folds both of data's
        /// dictionaries into the matching dictionaries here through MergeIntDictionaries. Only this
        /// instance changes; data is read. For example, 2 actors here plus 3 in data gives 5.
        /// </summary>
        public void Add(MixpanelWorldData data)
        {
            ActorsCount += data.ActorsCount;
            CharactersCount += data.CharactersCount;
            CoilActorsCount += data.CoilActorsCount;
            
            MixpanelPropertiesBuilder.MergeIntDictionaries(DeviceCount, data.DeviceCount);
            MixpanelPropertiesBuilder.MergeIntDictionaries(DeviceTypeCount, data.DeviceTypeCount);
        }

        /// <summary>
        /// Builds a flat dictionary with fixed snake_case keys. The two device dictionaries go in
        /// as the same objects, not copies, so later changes to DeviceCount or DeviceTypeCount show
        /// up in a dictionary returned earlier.
        /// </summary>
        public Dictionary<string, object> ToMixpanelFormat()
        {
            Dictionary<string, object> mixpanelData = new()
            {
                { "actors", ActorsCount },
                { "coil_actors", CoilActorsCount },
                { "characters", CharactersCount },
                { "device_count", DeviceCount },
                { "device_type_count", DeviceTypeCount }
            };

            return mixpanelData;
        }

        /// <summary>
        /// Three labelled lines, one per scalar count, then whatever text IntDictionaryToString
        /// produces for each device dictionary, joined with no extra separator.
        /// </summary>
        public override string ToString()
        {
            string mixpanelData = $"Actors: {ActorsCount}\n" +
                                  $"Coil Actors: {CoilActorsCount}\n" +
                                  $"Characters: {CharactersCount}\n" +
                                  MixpanelPropertiesBuilder.IntDictionaryToString(DeviceCount) +
                                  MixpanelPropertiesBuilder.IntDictionaryToString(DeviceTypeCount);

            return mixpanelData;
        }
    }

    /// <summary>
    /// The single object that is serialized as a whole to a JSON file. Public fields are written as
    /// they are; private fields marked with PropertyAttribute are included too, and
    /// studioSettingsOptions is left out.
    /// </summary>
    [Serializable]
    public class StudioPlayerPrefs
    {
        private const string PERSISTENT_FILE_NAME = "StudioPlayerPrefs.dat";

        public string CustomRecordedClipName;
        public bool hasOfflineInformationBeenShown;
        public bool golemFirstTimeConnectedShown;
        public bool HasDetectedCoilPro;
        public int lastShownVersionUpdate;
        public bool isGodModeEnabled;
        
        /// <summary>
        /// Recomputed on every access from the runtime's persistent data path, so load, save and
        /// delete all use the same location.
        /// </summary>
        private static string s_fullFileName => Path.Combine(StudioRuntimeUnity.persistentDataPath, PERSISTENT_FILE_NAME);
        
        /// <summary>
        /// The serializable snapshot of the settings. It is the only form of the studio settings
        /// written to or read from disk, and Save refreshes it from studioSettingsOptions before
        /// each write.
        /// </summary>
        [PropertyAttribute] private StudioSettingsOptionsDTO studioSettingsOptionsDto = new StudioSettingsOptionsDTO(); 
        
        /// <summary>
        /// The live settings object the UI works with. JSON skips it, so after deserialization it
        /// holds constructor defaults until LoadFromFile replaces it with one built from the DTO.
        /// </summary>
        [IgnoreAttribute] public StudioSettingsOptions studioSettingsOptions = new StudioSettingsOptions();
        
        
        public FbxImporterOptions fbxImporterOptions = new FbxImporterOptions();
        public ExportOptions exportOptions = new ExportOptions();
        
        /// <summary>
        /// Exposed as readonly, so the list itself is never swapped; SetDefaultLiveForwardItems
        /// adds to it in place.
        /// </summary>
        [HideInInspector]
        public readonly EventList<LiveStreamingItem> liveForwardItems = new();
        public LiveForwarderOptions LiveForwarderOptions = new();
        
        public DashboardSortingOptions dashboardSortingOptions = new();

        public EventVariable<bool> showOwnScenesOnly = new EventVariable<bool>(false);
        /// <summary>
        /// Remembers one project per team. Setting a key again overwrites the earlier choice.
        /// </summary>
        public Dictionary<TeamId, ProjectId> lastSelectedProjectIdByTeamId = new();
        public EventVariable<bool> isFootLockGizmosShown = new EventVariable<bool>(true);
        public EventVariable<bool> showCalibrationTutorialVideo = new EventVariable<bool>(true);
        public EventVariable<SceneViewRightPanelTabsEnum> sceneViewSelectedRightPanelTab = new EventVariable<SceneViewRightPanelTabsEnum>(SceneViewRightPanelTabsEnum.Details);
        public bool ShowOnboardingContent = true;
        public List<UserId> firstTimeLoggedUsers = new();
        
        public StudioOnboardingState StudioOnboarding = new();
        
        public StudioRatingOptions studioRatingOptions = new();

        public CoilFirmwareCheck CoilFirmwareCheck = new();

        public bool IsHandsSmoothingEnabled = true;

        public Dictionary<CollapsibleSections, bool> CollapsibleSections = new();

        /// <summary>
        /// True when any onboarding marker differs from its reset state: either boolean flag is
        /// set, at least one user is recorded, or StudioOnboarding reports values.
        /// ResetOnboardingValues clears the parts this class owns so that this turns false.
        /// </summary>
        public bool IsAnyOnboardingValueSet => 
            golemFirstTimeConnectedShown 
            || HasDetectedCoilPro 
            || firstTimeLoggedUsers.Count > 0 
            || StudioOnboarding.HasOnboardingValues();

        /// <summary>
        /// Falls back to a fresh instance when the file is missing or deserializes to null. A file
        /// that exists but cannot be parsed, or cannot be read, throws to the caller.
        /// </summary>
        public static StudioPlayerPrefs LoadFromFile()
        {
            StudioPlayerPrefs playerPrefs;

            if (File.Exists(s_fullFileName))
            {
                string json = File.ReadAllText(s_fullFileName);
                playerPrefs = JsonConvert.DeserializeObject<StudioPlayerPrefs>(json) ?? new StudioPlayerPrefs();
            }
            else
            {
                playerPrefs = new StudioPlayerPrefs();
            }
            
            // Must come before Save. Save copies studioSettingsOptions into the DTO, so saving
            // first would overwrite the loaded DTO with constructor defaults. The lambda captures
            // the local instance, so later Save invocations on the settings write this same prefs
            // object.
            playerPrefs.studioSettingsOptions = new StudioSettingsOptions(playerPrefs.studioSettingsOptionsDto) { Save = () => playerPrefs.Save() };
            // Writes the file right after loading, which creates it on first run and rewrites it
            // in the current shape otherwise.
            playerPrefs.Save();
            
            return playerPrefs;
        }
        
        /// <summary>
        /// Fills the gaps a freshly loaded file can have. It adds a live forward item for each
        /// target not yet present, puts the default Golem port in when the port list is empty, and
        /// stores the given firmware only if none is known yet. Then it saves once.
        /// </summary>
        public void SetMissingDefaultValues(FirmwareVersion coilFirmwareVersion)
        {
            SetDefaultLiveForwardItems();
            studioSettingsOptions.InitializeDefaultValues();
            CoilFirmwareCheck.InitializeIfEmpty(coilFirmwareVersion);
            
            Save();
        }

        /// <summary>
        /// Pushes the live settings into the DTO first so the serialized snapshot is current, makes
        /// sure the target directory exists, and then replaces the whole file with the new JSON.
        /// </summary>
        public void Save()
        {
            studioSettingsOptionsDto.UpdateDto(studioSettingsOptions);

            string json = JsonConvert.SerializeObject(this);
            new System.IO.FileInfo(s_fullFileName)?.Directory?.Create();
            File.WriteAllText(s_fullFileName, json);
        }
        
        /// <summary>
        /// Removes the prefs file. The in-memory instance is untouched, so a later Save writes it
        /// again.
        /// </summary>
        public static void DeleteAll() => Entities.Abstractions.Helper.IO.IOHelper.DeleteFile(s_fullFileName);
        
        /// <summary>
        /// Iterates every LiveStreamingTarget value and skips targets that already have an item, so
        /// repeated calls add nothing new and existing user items keep their connections. A missing
        /// target gets one item holding a single default connection.
        /// </summary>
        private void SetDefaultLiveForwardItems()
        {
            foreach (LiveStreamingTarget target in Enum.GetValues(typeof(LiveStreamingTarget)))
            {
                if (liveForwardItems.FirstOrDefault(x => x.target == target) != null)
                {
                    continue;
                }
                
                var liveForwardItem = new LiveStreamingItem
                {
                    target = target
                };
                liveForwardItem.liveStreamingConnectionItems.Add(LiveStreamingConnectionItem.CreateDefaultItemFor(target));
                
                liveForwardItems.Add(liveForwardItem);
            }
        }

        /// <summary>
        /// Toggles collapsible UI section
        /// </summary>
        /// <param name="section">Section to be shown or hidden</param>
        /// <returns>True if section is open</returns>
        public bool ToggleCollapsibleSection(CollapsibleSections section)
        {
            // Reading the state first adds the section with the default true when it is absent
            // (and saves). Example: for a new section the read gives true, so the toggle stores
            // and returns false.
            bool enableSection = !GetCollapsibleSectionState(section);
            CollapsibleSections[section] = enableSection;
            Save();
            return enableSection;
        }

        /// <summary>
        /// Adds or overwrites the stored state for the section and saves immediately.
        /// </summary>
        public void SetCollapsibleSectionState(CollapsibleSections section, bool state)
        {
            if (!CollapsibleSections.ContainsKey(section))
            {
                CollapsibleSections.Add(section, state);
            }
            else
            {
                CollapsibleSections[section] = state;
            } 
            Save();
        }

        /// <summary>
        /// Checks if collapsable UI section is enabled (open)
        /// </summary>
        /// <param name="defaultValue">Default value to be set if no saved value is found</param>
        public bool GetCollapsibleSectionState(CollapsibleSections section, bool defaultValue = true)
        {
            // A first read is a write: the default value is stored and saved, so later calls
            // return that value even if they pass a different default.
            if (!CollapsibleSections.ContainsKey(section))
            {
                CollapsibleSections.Add(section, defaultValue);
                Save();
            }
            
            return CollapsibleSections[section];
        }
        
        /// <summary>
        /// Clears the three onboarding markers held here and resets StudioOnboarding with the flag
        /// false, then saves so the cleared state survives a restart.
        /// </summary>
        public void ResetOnboardingValues()
        {
            golemFirstTimeConnectedShown = false;
            HasDetectedCoilPro = false;
            firstTimeLoggedUsers.Clear();
            StudioOnboarding.ResetOnboardingValues(false);
            Save();
        }
    }

    /// <summary>
    /// Per-panel sort choices, serialized through a private dictionary.
    /// </summary>
    public class DashboardSortingOptions
    {
        [PropertyAttribute]
        private readonly Dictionary<DashboardPanelsEnum, SortingOption> dashboardSortingOptions;

        public DashboardSortingOptions()
        {
            // Seeds five panels. The three project and sample panels sort by last modified date;
            // the two library panels sort by created date.
            dashboardSortingOptions =
                new Dictionary<DashboardPanelsEnum, SortingOption>
                {
                    { DashboardPanelsEnum.Projects, new SortingOption(SortingTypes.ByLastModifiedDate) },
                    { DashboardPanelsEnum.SingleProject, new SortingOption(SortingTypes.ByLastModifiedDate) },
                    { DashboardPanelsEnum.Samples, new SortingOption(SortingTypes.ByLastModifiedDate) },
                    { DashboardPanelsEnum.MotionLibrary, new SortingOption(SortingTypes.ByCreatedDate) },
                    { DashboardPanelsEnum.TeamLibrary, new SortingOption(SortingTypes.ByCreatedDate) }
                };
        }

        /// <summary>
        /// Returns the stored option or, for a panel with no entry, stores and returns a new
        /// last-modified option. That insert is not saved here; it reaches disk with the next Save.
        /// </summary>
        public SortingOption GetSortingOption(DashboardPanelsEnum panel)
        {
            if (dashboardSortingOptions.TryGetValue(panel, out var option))
            {
                return option;
            }
            
            var sortingOption = new SortingOption(SortingTypes.ByLastModifiedDate);
            dashboardSortingOptions.Add(panel, sortingOption);
            return sortingOption;
        }

        /// <summary>
        /// Adds or replaces the panel's option, then persists through the global prefs instance, so
        /// the change reaches disk only when this object belongs to that instance.
        /// </summary>
        public void SaveSortingOption(DashboardPanelsEnum panel, SortingOption option)
        {
            if (dashboardSortingOptions.ContainsKey(panel))
            {
                dashboardSortingOptions[panel] = option;
            }
            else
            {
                dashboardSortingOptions.Add(panel, option);
            }
            
            StudioRuntimeUnity.playerPrefs.Save();
        }
    }

    /// <summary>
    /// Remembers the highest firmware version seen, stored as its raw uint so it serializes as a
    /// plain number.
    /// </summary>
    public class CoilFirmwareCheck
    {
        [PropertyAttribute]
        private uint _latestKnownFirmwareUInt;

        /// <summary>
        /// Stores the version only when it compares greater than the stored one, so older or equal
        /// versions leave it unchanged and cause no save.
        /// </summary>
        public void RegisterLatestKnownFirmware(FirmwareVersion firmwareVersion)
        {
            if (firmwareVersion > new FirmwareVersion(_latestKnownFirmwareUInt)) 
            {
                _latestKnownFirmwareUInt = firmwareVersion.Value;
                StudioRuntimeUnity.playerPrefs.Save();
            }
        }

        /// <summary>
        /// True when the given version compares greater than the stored one; an equal version gives
        /// false.
        /// </summary>
        public bool HasNewFirmware(FirmwareVersion firmwareVersion)
        {
            return new FirmwareVersion(_latestKnownFirmwareUInt) < firmwareVersion;
        }
        
        /// <summary>
        /// Fills the stored version only while it still holds the uint default of 0; after that,
        /// only RegisterLatestKnownFirmware can raise it.
        /// </summary>
        public void InitializeIfEmpty(FirmwareVersion firmwareVersion)
        {
            if (_latestKnownFirmwareUInt == 0)
            {
                RegisterLatestKnownFirmware(firmwareVersion);
            }
        }
    }

    /// <summary>
    /// Decides when the rating panel may appear, from two action counters and the time it was last
    /// shown, all persisted with the prefs.
    /// </summary>
    public class StudioRatingOptions
    {
        private const int CORE_ACTIONS_THRESHOLD = 10;
        private const int TRACKED_ACTIONS_THRESHOLD = 50;
        private const int COOLDOWN_DAYS = 30;
        /// <summary>
        /// Thirty whole days. The comparison below uses local time from DateTime.Now.
        /// </summary>
        private static readonly TimeSpan s_cooldownTimespan = new(COOLDOWN_DAYS, 0, 0, 0);

        /// <summary>
        /// Starts as DateTime's default minimum value, so before the first RegisterShown the
        /// elapsed time far exceeds the cooldown and no cooldown applies.
        /// </summary>
        [PropertyAttribute]
        private DateTime _lastShownDateTime;
        
        [PropertyAttribute]
        private int _coreActionsPerformed;
        
        [PropertyAttribute]
        private int _trackedActionsPerformed;

        /// <summary>
        /// Both conditions must hold. Example: 12 tracked actions of which 10 are core, with the
        /// last showing 31 days ago, gives true; the same counts 20 days after a showing give
        /// false.
        /// </summary>
        public bool ShouldShowRatingPanel()
        {
            return !HasCooldown() && HasPerformedSufficientActions();
        }

        private bool HasCooldown()
        {
            return DateTime.Now - _lastShownDateTime < s_cooldownTimespan;
        }
        
        /// <summary>
        /// Either counter alone is enough: 10 core actions, or 50 tracked actions of any kind.
        /// </summary>
        private bool HasPerformedSufficientActions()
        {
            return _coreActionsPerformed >= CORE_ACTIONS_THRESHOLD || _trackedActionsPerformed >= TRACKED_ACTIONS_THRESHOLD;
        }
        
        /// <summary>
        /// Starts a new cooldown from now and zeroes both counters, so the next showing needs a
        /// fresh set of actions as well as 30 elapsed days.
        /// </summary>
        public void RegisterShown()
        {
            _lastShownDateTime = DateTime.Now;
            
            _coreActionsPerformed = 0;
            _trackedActionsPerformed = 0;
            
            StudioRuntimeUnity.playerPrefs.Save();
        }

        /// <summary>
        /// Every action counts as tracked; a core action also counts as core. Ten core actions
        /// therefore add 10 to both counters. Each call saves the whole prefs file.
        /// </summary>
        public void RegisterAction(bool isCoreAction = false)
        {
            _trackedActionsPerformed++;
            if (isCoreAction)
            {
                _coreActionsPerformed++;
            }
                
            StudioRuntimeUnity.playerPrefs.Save();
        }
    }

    /// <summary>
    /// The live, observable studio settings. Each setting is an EventVariable or EventList with a
    /// matching default constant, and the serialized form lives in StudioSettingsOptionsDTO.
    /// </summary>
    public class StudioSettingsOptions
    {
        public const float DEFAULT_UI_SCALE = 1f;
        public const float DEFAULT_CALIBRATION_COUNTDOWN = 3f;
        public const float DEFAULT_RECORDING_COUNTDOWN = 0f;

        public const bool DEFAULT_ENTER_ISOLATION_MODE = true;
        public const bool DEFAULT_SOUND_ENABLED = true;
        public const bool DEFAULT_AMBIENT_OCCLUSION_ENABLED = true;
        public const bool DEFAULT_MESH_OUTLINE_ENABLED = true;
        public const bool DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED = false;
        public const bool DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED = false;
        public const bool DEFAULT_USER_FEEDBACK_ENABLED = true;
        public const bool DEFAULT_ONBOARDING_CONTENT_ENABLED = true;
        public const bool DEFAULT_AUTO_PAIR_CONNECTED_DEVICES = true;
        public const bool DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION = true;

        public const int DEFAULT_SENSOR_HUB_LISTEN_PORT = 14041;
        public const int DEFAULT_COMMAND_API_PORT = 14053;
        public const string DEFAULT_COMMAND_API_KEY = "1234";
        public const int DEFAULT_GOLEM_RECEIVER_PORT = 12351;
        public const int DEFAULT_UDP_TRIGGER_MESSAGES_PORT = 14047;
        public const UiUtilities.MeasurementMetrics DEFAULT_MEASUREMENT_METRIC = UiUtilities.MeasurementMetrics.METRIC;

        /// <summary>
        /// Callback that persists the settings. Nothing here assigns it; LoadFromFile sets it to
        /// the owning prefs' Save. ResetAllSettingsToDefault and SaveStudioSettings invoke it, so
        /// an instance without the callback throws there.
        /// </summary>
        public Action Save;

        public EventVariable<float> userScale { get; } = new(DEFAULT_UI_SCALE);
        public EventVariable<bool> isSoundEnabled { get; } = new(DEFAULT_SOUND_ENABLED);
        public EventVariable<bool> IsUserFeedbackEnabled { get; } = new(DEFAULT_USER_FEEDBACK_ENABLED);
        public EventVariable<bool> IsOnboardingContentEnabled { get; } = new(DEFAULT_ONBOARDING_CONTENT_ENABLED);
        public EventVariable<UiUtilities.MeasurementMetrics> MeasurementMetric { get; } = new(DEFAULT_MEASUREMENT_METRIC);
        public EventVariable<float> calibrationCountdown { get; } = new(DEFAULT_CALIBRATION_COUNTDOWN);
        public EventVariable<float> recordingCountdown { get; } = new(DEFAULT_RECORDING_COUNTDOWN);
        public EventVariable<bool> isEnterIsolationModeAfterRecordingEnabled { get; } = new(DEFAULT_ENTER_ISOLATION_MODE);
        public EventVariable<bool> isAmbientOcclusionEnabled { get; } = new(DEFAULT_AMBIENT_OCCLUSION_ENABLED);
        public EventVariable<bool> IsMeshOutlineEnabled { get; } = new(DEFAULT_MESH_OUTLINE_ENABLED);
        public EventVariable<int> sensorHubListenPort { get; } = new(DEFAULT_SENSOR_HUB_LISTEN_PORT);
        public EventList<int> sonyGolemListenPorts { get; } = new();
        public EventVariable<int> commandApiPort { get; } = new(DEFAULT_COMMAND_API_PORT);
        public EventVariable<string> commandApiKey { get; } = new(DEFAULT_COMMAND_API_KEY);
        public EventVariable<bool> IsSendUDPTriggerMessagesEnabled { get; } = new(DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED);
        public EventVariable<bool> IsReceiveUDPTriggerMessagesEnabled { get; } = new(DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED);
        public EventVariable<int> UDPTriggerMessagesPort { get; } = new(DEFAULT_UDP_TRIGGER_MESSAGES_PORT);
        public EventVariable<bool> IsAutoPairConnectedDevicesEnabled { get; } = new(DEFAULT_AUTO_PAIR_CONNECTED_DEVICES);
        public EventVariable<bool> ReInitializeCoilProOnCalibration { get; } = new(DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION);

        /// <summary>
        /// Assigns every default explicitly. The port list is cleared before the default Golem port
        /// is added, so it ends with exactly one entry.
        /// </summary>
        public StudioSettingsOptions()
        {
            userScale.Value = DEFAULT_UI_SCALE;
            isSoundEnabled.Value = DEFAULT_SOUND_ENABLED;
            IsUserFeedbackEnabled.Value = DEFAULT_USER_FEEDBACK_ENABLED;
            IsOnboardingContentEnabled.Value = DEFAULT_ONBOARDING_CONTENT_ENABLED;
            MeasurementMetric.Value = DEFAULT_MEASUREMENT_METRIC;
            calibrationCountdown.Value = DEFAULT_CALIBRATION_COUNTDOWN;
            recordingCountdown.Value = DEFAULT_RECORDING_COUNTDOWN;
            isEnterIsolationModeAfterRecordingEnabled.Value = DEFAULT_ENTER_ISOLATION_MODE;
            isAmbientOcclusionEnabled.Value = DEFAULT_AMBIENT_OCCLUSION_ENABLED;
            IsMeshOutlineEnabled.Value = DEFAULT_MESH_OUTLINE_ENABLED;

            sonyGolemListenPorts.Clear();
            sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
            
            IsAutoPairConnectedDevicesEnabled.Value = DEFAULT_AUTO_PAIR_CONNECTED_DEVICES;
            ReInitializeCoilProOnCalibration.Value = DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION;
            sensorHubListenPort.Value = DEFAULT_SENSOR_HUB_LISTEN_PORT;
            commandApiPort.Value = DEFAULT_COMMAND_API_PORT;
            commandApiKey.Value = DEFAULT_COMMAND_API_KEY;
            IsSendUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED;
            IsReceiveUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED;
            UDPTriggerMessagesPort.Value = DEFAULT_UDP_TRIGGER_MESSAGES_PORT;
        }

        /// <summary>
        /// Copies every field from the DTO. The port list takes the DTO's ports in order; when the
        /// DTO list is empty it stays empty until InitializeDefaultValues adds the default.
        /// </summary>
        public StudioSettingsOptions(StudioSettingsOptionsDTO studioSettingsOptionsDto)
        {
           userScale.Value = studioSettingsOptionsDto.userScale;
            isSoundEnabled.Value = studioSettingsOptionsDto.isSoundEnabled;
            IsUserFeedbackEnabled.Value = studioSettingsOptionsDto.IsUserFeedbackEnabled;
            IsOnboardingContentEnabled.Value = studioSettingsOptionsDto.IsOnboardingContentEnabled;
            MeasurementMetric.Value = studioSettingsOptionsDto.MeasurementMetric;
            calibrationCountdown.Value = studioSettingsOptionsDto.calibrationCountdown;
            recordingCountdown.Value = studioSettingsOptionsDto.recordingCountdown;
            isEnterIsolationModeAfterRecordingEnabled.Value = studioSettingsOptionsDto.isEnterIsolationModeAfterRecordingEnabled;
            isAmbientOcclusionEnabled.Value = studioSettingsOptionsDto.isAmbientOcclusionEnabled;
            IsMeshOutlineEnabled.Value = studioSettingsOptionsDto.IsMeshOutlineEnabled;
            IsAutoPairConnectedDevicesEnabled.Value = studioSettingsOptionsDto.IsAutoPairConnectedDevicesEnabled;
            ReInitializeCoilProOnCalibration.Value = studioSettingsOptionsDto.ReInitializeCoilProOnCalibration;
            sensorHubListenPort.Value = studioSettingsOptionsDto.sensorHubListenPort;
            
            sonyGolemListenPorts.Clear();
            sonyGolemListenPorts.AddRange(studioSettingsOptionsDto.sonyGolemListenPorts);
            
            commandApiPort.Value = studioSettingsOptionsDto.commandApiPort;
            commandApiKey.Value = studioSettingsOptionsDto.commandApiKey;
            IsSendUDPTriggerMessagesEnabled.Value = studioSettingsOptionsDto.IsSendUDPTriggerMessagesEnabled;
            IsReceiveUDPTriggerMessagesEnabled.Value = studioSettingsOptionsDto.IsReceiveUDPTriggerMessagesEnabled;
            UDPTriggerMessagesPort.Value = studioSettingsOptionsDto.UDPTriggerMessagesPort;
        }
        
        /// <summary>
        /// Only fills the Golem port list when it is empty. Other settings are not touched.
        /// </summary>
        public void InitializeDefaultValues()
        {
            if (sonyGolemListenPorts.Count == 0)
            {
                sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
            }
        }

        /// <summary>
        /// Resets each StudioSettingsEnum member in turn and saves once at the end. An enum member
        /// without a case makes ResetSettingToDefault throw partway through, before the save.
        /// </summary>
        public void ResetAllSettingsToDefault()
        {
            foreach (StudioSettingsEnum setting in Enum.GetValues(typeof(StudioSettingsEnum)))
            {
                ResetSettingToDefault(setting);
            }
            
            Save.Invoke();
        }

        /// <summary>
        /// One case per setting. A value with no case reaches the default branch and throws, so a
        /// new enum member needs a matching case here.
        /// </summary>
        public void ResetSettingToDefault(StudioSettingsEnum setting)
        {
            switch (setting)
            {
                case StudioSettingsEnum.UI_SCALE:
                    userScale.Value = DEFAULT_UI_SCALE;
                    break;
                case StudioSettingsEnum.CALIBRATION_COUNTDOWN:
                    calibrationCountdown.Value = DEFAULT_CALIBRATION_COUNTDOWN;
                    break;
                case StudioSettingsEnum.RECORDING_COUNTDOWN:
                    recordingCountdown.Value = DEFAULT_RECORDING_COUNTDOWN;
                    break;
                case StudioSettingsEnum.AUTO_ENTER_ISOLATION_MODE:
                    isEnterIsolationModeAfterRecordingEnabled.Value = DEFAULT_ENTER_ISOLATION_MODE;
                    break;
                case StudioSettingsEnum.COMMAND_API_KEY:
                    commandApiKey.Value = DEFAULT_COMMAND_API_KEY;
                    break;
                case StudioSettingsEnum.COMMAND_API_PORT:
                    commandApiPort.Value = DEFAULT_COMMAND_API_PORT;
                    break;
                case StudioSettingsEnum.SENSOR_HUB_PORT:
                    sensorHubListenPort.Value = DEFAULT_SENSOR_HUB_LISTEN_PORT;
                    break;
                case StudioSettingsEnum.AMBIENT_OCCLUSION:
                    isAmbientOcclusionEnabled.Value = DEFAULT_AMBIENT_OCCLUSION_ENABLED;
                    break;
                case StudioSettingsEnum.MESH_OUTLINE:
                    IsMeshOutlineEnabled.Value = DEFAULT_MESH_OUTLINE_ENABLED;
                    break;
                case StudioSettingsEnum.SOUND_ENABLED:
                    isSoundEnabled.Value = DEFAULT_SOUND_ENABLED;
                    break;
                case StudioSettingsEnum.USER_FEEDBACK_ENABLED:
                    IsUserFeedbackEnabled.Value = DEFAULT_USER_FEEDBACK_ENABLED;
                    break;
                case StudioSettingsEnum.ONBOARDING_CONTENT_ENABLED:
                    IsOnboardingContentEnabled.Value = DEFAULT_ONBOARDING_CONTENT_ENABLED;
                    break;
                case StudioSettingsEnum.MEASUREMENT_METRIC:
                    MeasurementMetric.Value = DEFAULT_MEASUREMENT_METRIC;
                    break;
                // Resetting the list means clearing it and adding the single default port, which
                // leaves the count at one.
                case StudioSettingsEnum.SONY_GOLEM_LISTEN_PORTS:
                    sonyGolemListenPorts.Clear();
                    sonyGolemListenPorts.Add(DEFAULT_GOLEM_RECEIVER_PORT);
                    break;
                case StudioSettingsEnum.SEND_UDP_TRIGGER_MESSAGES:
                    IsSendUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED;
                    break;
                case StudioSettingsEnum.RECEIVE_UDP_TRIGGER_MESSAGES:
                    IsReceiveUDPTriggerMessagesEnabled.Value = DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED;
                    break;
                case StudioSettingsEnum.UDP_TRIGGER_MESSAGES_PORT:
                    UDPTriggerMessagesPort.Value = DEFAULT_UDP_TRIGGER_MESSAGES_PORT;
                    break;
                case StudioSettingsEnum.AUTO_PAIR_CONNECTED_DEVICES:
                    IsAutoPairConnectedDevicesEnabled.Value = DEFAULT_AUTO_PAIR_CONNECTED_DEVICES;
                    break;
                case StudioSettingsEnum.REINITIALIZE_COIL_ON_CALIBRATION:
                    ReInitializeCoilProOnCalibration.Value = DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION;
                    break;
                default:
                    throw new Exception($"Studio setting {setting} does not exist");
            }
        }

        /// <summary>
        /// Compares each setting with its default constant. The float settings need exact equality.
        /// The port list passes only when it holds exactly one entry and that entry is the default
        /// Golem port; for example, the default port plus one other gives false.
        /// </summary>
        public bool AreDefaultSettings()
        {
            if (userScale == DEFAULT_UI_SCALE 
                && isSoundEnabled == DEFAULT_SOUND_ENABLED
                && IsUserFeedbackEnabled == DEFAULT_USER_FEEDBACK_ENABLED
                && IsOnboardingContentEnabled == DEFAULT_ONBOARDING_CONTENT_ENABLED
                && MeasurementMetric == DEFAULT_MEASUREMENT_METRIC
                && calibrationCountdown == DEFAULT_CALIBRATION_COUNTDOWN
                && recordingCountdown == DEFAULT_RECORDING_COUNTDOWN
                && isEnterIsolationModeAfterRecordingEnabled == DEFAULT_ENTER_ISOLATION_MODE
                && isAmbientOcclusionEnabled == DEFAULT_AMBIENT_OCCLUSION_ENABLED
                && IsMeshOutlineEnabled == DEFAULT_MESH_OUTLINE_ENABLED
                && sensorHubListenPort == DEFAULT_SENSOR_HUB_LISTEN_PORT
                && commandApiPort == DEFAULT_COMMAND_API_PORT
                && commandApiKey == DEFAULT_COMMAND_API_KEY
                && sonyGolemListenPorts.Count() == 1
                && sonyGolemListenPorts.Contains(DEFAULT_GOLEM_RECEIVER_PORT)
                && IsReceiveUDPTriggerMessagesEnabled == DEFAULT_UDP_RECEIVE_TRIGGER_MESSAGES_ENABLED
                && IsSendUDPTriggerMessagesEnabled == DEFAULT_UDP_SEND_TRIGGER_MESSAGES_ENABLED
                && UDPTriggerMessagesPort == DEFAULT_UDP_TRIGGER_MESSAGES_PORT
                && IsAutoPairConnectedDevicesEnabled == DEFAULT_AUTO_PAIR_CONNECTED_DEVICES
                && ReInitializeCoilProOnCalibration == DEFAULT_REINITIALIZE_COIL_ON_CALIBRATION
              )
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Persists through the Save callback, which must be assigned first.
        /// </summary>
        public void SaveStudioSettings()
        {
            Save.Invoke();
        }
    }
}
