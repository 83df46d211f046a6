/*
 * Turns application actions into analytics events. Each public Track method collects
 * event-specific values into a property dictionary and passes it, with an event name, to one
 * private sender. Initialize has to run first, because it fills the shared base properties that
 * the sender copies into every ordinary event, and it also registers them with the runtime as
 * defaults. The sender merges the base, context, connected-device and event properties, serializes
 * them to JSON, and publishes them through the runtime's Mixpanel publisher along with the
 * distinct id and the client id. Most Track methods start the send without waiting for it; only
 * the session-end, log-out and live-production-metric paths await it. A session flag keeps the
 * start and end events paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Studio.LiveStreamFrames.Structs;
using Jalvorix.Smartsuit.Studio;
using EntityTypes.Enums;
using Newtonsoft.Json;
using Serilog;
using Studio2.Scripts.UI.Elements;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using JalvorixSession;
using JalvorixSession.models;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Utilities;
using EntityTypes;
using EntityMathematics.Extensions;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Holds one client id, one set of base properties and one session flag for its whole lifetime,
    /// so the same instance should receive Initialize and every later Track call. Events tracked
    /// before Initialize still go out, but their base part is empty.
    /// </summary>
    public class StudioMixPanelTrackingManager : IStudioMixPanelTrackingManager
    {
        /// <summary>
        /// Two-decimal format used where a float is sent as text. For example, 0.456f becomes
        /// "0.46" (the decimal separator follows the current culture, because
        /// float.ToString(string) uses it).
        /// </summary>
        public const string MIXPANEL_FLOAT_TO_STRING = "F2";

        /// <summary>
        /// Threshold compared against a random number from 0 to 99 in AddMixPanelTrackingEvent. It
        /// only affects calls that pass sampledEvent = true.
        /// </summary>
        private const int SAMPLED_EVENT_PERCENTAGE = 10;

        /// <summary>
        /// Set by TrackSessionStart and cleared by TrackSessionEnd. It makes repeated starts or
        /// ends send nothing until the opposite call has happened.
        /// </summary>
        private bool _sessionStarted;
        
        /// <summary>
        /// Sent as client_id on every event, with no change.
        /// </summary>
        private readonly string _clientID;

        /// <summary>
        /// Filled once by Initialize with platform properties. Each ordinary event gets a fresh
        /// copy in PrepareInputPropertiesDict, so per-event additions never leak back into this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, object> _baseProps = new Dictionary<string, object>();
        private readonly ILogger _logger;
        /// <summary>
        /// Drives the sampling check for events flagged as sampled.
        /// </summary>
        private readonly System.Random _random = new System.Random();

        public StudioMixPanelTrackingManager(string clientID)
        {
            _logger = Logger.GetLogger<StudioMixPanelTrackingManager>();
            _clientID = clientID;
        }

        /// <summary>
        /// Must run before the base properties mean anything. It fills them, pushes them to the
        /// runtime as JSON default properties, and logs a summary of the build and machine.
        /// </summary>
        public void Initialize(SystemInfo systemInfo)
        {
            MixpanelPropertiesBuilder.AppendPlatformProperties(_baseProps, systemInfo);

            StudioRuntimeUnity.SetDefaultEventProperties(JsonConvert.SerializeObject(_baseProps));

            // The indexers below throw KeyNotFoundException if AppendPlatformProperties did not
            // add any of these keys. The whole log line therefore depends on that builder
            // supplying every one of them.
            _logger.Information(
                $"\n" +
                $"Build: {_baseProps["$app_version"]}.{_baseProps["$app_build_number"]}\n" +
                $"Device Service: {_baseProps["device_service_version"]} (Git SHA: {_baseProps["device_service_sha"]})\n" +
                $"MAC Address: {_baseProps["mac_address"]}\n" +
                $"OS: {_baseProps["$os"]}\n" +
                $"Locale: {_baseProps["os_language"]}-{_baseProps["mp_country_code"]}\n" +
                $"Resolution: {_baseProps["$screen_width"]}px x {_baseProps["$screen_height"]}px at {_baseProps["$screen_dpi"]} DPI");
        }

        /// <summary>
        /// The event name is the enum value's description text, and the event carries no extra
        /// properties. It still gets the base and context properties through the sender.
        /// </summary>
        public void TrackGenericEvent(GenericMixpanelEvents genericEvent)
        {
            _ = AddMixPanelTrackingEvent(genericEvent.GetDescription());
        }

        public void TrackLoginFailed(string resultMessage)
        {
            _ = AddMixPanelTrackingEvent("login_failed", new Dictionary<string, object>
            {
                { "login_result", resultMessage }
            });
        }

        public void TrackLoginClicked(string loginType)
        {
            _ = AddMixPanelTrackingEvent("login_clicked", new Dictionary<string, object>
            {
                { "login_type", loginType }
            });
        }

        /// <summary>
        /// Sends session_start only on the first call after construction or after a finished
        /// TrackSessionEnd. A second call while the flag is set returns without sending.
        /// </summary>
        public void TrackSessionStart()
        {
            if (_sessionStarted)
            {
                return;
            }

            // The flag is set before the send is started, and the send is not awaited. A second
            // call that arrives while the first send is in flight therefore already sees the
            // session as started.
            _sessionStarted = true;
            _ = AddMixPanelTrackingEvent("session_start");
        }

        /// <summary>
        /// Awaits the session_end send before clearing the flag. If the send throws, the flag stays
        /// set, so a later call tries again.
        /// </summary>
        public async Task TrackSessionEnd()
        {
            if (!_sessionStarted)
            {
                return;
            }

            await AddMixPanelTrackingEvent("session_end");
            _sessionStarted = false;
        }

        /// <summary>
        /// The order is fixed: user_log_out is sent and awaited first, then the session is ended.
        /// Both events therefore leave while the session flag is still set.
        /// </summary>
        public async Task TrackUserLogOut()
        {
            await AddMixPanelTrackingEvent("user_log_out");
            await TrackSessionEnd();
        }

        /// <summary>
        /// Offline duration is sent as a fractional day count from TimeSpan.TotalDays. For example,
        /// 36 hours gives 1.5.
        /// </summary>
        public void TrackUserPlanEntitlementsLoaded(IPlanEntitlements entitlements)
        {
            _ = AddMixPanelTrackingEvent("user_plan_entitlements_loaded", new Dictionary<string, object>
            {
                { "subscription_plan", entitlements.PlanType.ToMixpanelFormat() },
                { "offline_duration_days", entitlements.OfflineDuration.TotalDays },
                { "skip_sync", entitlements.DisableSyncing },
                { "face_capture_access", entitlements.AccessFaceCapture }
            });
        }

        public void TrackCameraStateChange(string view)
        {
            _ = AddMixPanelTrackingEvent("changed_camera_side", new Dictionary<string, object>
            {
                { "camera_side", view },
            });
        }

        /// <summary>
        /// Reports only what differs between the two profiles. The panel mode is always included,
        /// and a name change is signalled without sending the name itself.
        /// </summary>
        public void TrackActorProfileUpdated(
            ActorProfileData changedValues, ActorProfileData originalValues,
            ActorProfilePanelMode panelMode)
        {
            var props = new Dictionary<string, object> { { "panel_mode", panelMode.ToString() } };

            if (changedValues.Name != originalValues.Name)
            {
                // The new name is replaced by a fixed placeholder, so the event records that the
                // name changed but not its value.
                props.Add("actor_name", "***annonymized***");
            }

            if (changedValues.Color != originalValues.Color)
            {
                props.Add("actor_color", changedValues.Color);
            }

            // Walks only the dimensions present in the original profile's measurements. A
            // dimension that exists only in the changed profile is never reported.
            foreach (var dimension in originalValues.Measurements.Keys)
            {
                float originalValue;
                float changedValue;

                bool originalAnyDimensionFound = originalValues.GetDimensionValue(dimension, out originalValue);
                bool changedAnyDimensionFound = changedValues.GetDimensionValue(dimension, out changedValue);

                // Both lookups must succeed before the values are compared. A failed lookup on
                // either side skips that dimension, whatever its values are.
                bool didDimensionExistBeforeUpdate = originalAnyDimensionFound && changedAnyDimensionFound;
                bool didNewDimensionExist = changedValue != originalValue;

                // For example, an original value of 1.80 and a changed value of 1.85 add an entry
                // keyed by the dimension's ToString text, holding the measurement string of 1.85.
                // Equal values add nothing.
                if (didDimensionExistBeforeUpdate && didNewDimensionExist)
                {
                    props.Add(dimension.ToString(), changedValue.GetMeasurementString());
                }
            }

            _ = AddMixPanelTrackingEvent("actor_profile_set", props);
        }

        public void TrackCalibrationPerformed(
            bool calibrationSuccessful,
            CalibrationRequestArgs calibrationArgs,
            CoilProComponent coilProComponent
        )
        {
            // The counts enumerate the two actor sequences supplied by the request arguments. An
            // empty sequence yields 0.
            var props = new Dictionary<string, object>
            {
                { "calibration_success", calibrationSuccessful },
                { "global_positioning_calibration", calibrationArgs.DoCoilProCalibration },
                { "calibrated_actors_count", calibrationArgs.ActorsToCalibrate.Count() },
                { "calibrated_coil_actors_count", calibrationArgs.CoilActorsToCalibrate.Count() }
            };

            // The coil properties appear only when a coil component is passed. With null, the
            // event carries only the four calibration entries.
            if (coilProComponent != null)
            {
                // The value is inverted, so true means the component is not using a custom height.
                props.Add("coil_auto_set_height", !coilProComponent.UseCustomHeight);
                props.Add("coil_height_cm", coilProComponent.GetHeightFromFloor().MetersToCm());
                props.Add("coil_is_upside_down", coilProComponent.IsUpsideDown());
                props.Add("coil_capture_space_visible", coilProComponent.IsCaptureSpaceVisible);
            }

            _ = AddMixPanelTrackingEvent("calibration_performed", props);
        }

        /// <summary>
        /// Gathers pairing state for body, both hands and face, plus the coil connection. It then
        /// sends one actor_calibrated event describing what was calibrated and which devices took
        /// part.
        /// </summary>
        public void TrackActorCalibrated(NewtonComponent newtonComponent, global::EntityTypes.CommandApiTypes.CommandAPICalibrationInput input)
        {
            var isBodyCapturePaired = newtonComponent.TryGetPairedBodyCapture(out var bodyCapture);

            var isHandLeftPaired = newtonComponent.TryGetPairedSmartgloveLeft(out var leftGlove);
            var isHandRightPaired = newtonComponent.TryGetPairedSmartgloveRight(out var rightGlove);

            var isFaceCapturePaired = newtonComponent.TryGetPairedFaceCapture(out var faceCapture);

            var isCoilProConnected = CoilProHelper.IsCoilProConnected(newtonComponent, out var coilPro);

            // Each calibrated_* flag is true only when the input did not ask to skip that part and
            // the hardware is present. For gloves, both the left and the right glove must be
            // paired.
            var props = new Dictionary<string, object>
            {
                { "calibrated_smartsuit", !input.skipSuit && newtonComponent.IsPairedToSmartsuitPro(true) },
                { "calibrated_smartgloves", !input.skipGloves && isHandLeftPaired && isHandRightPaired },
                { "coil_connected", isCoilProConnected },
            };

            // The coil block reads the arm sensor position of each paired glove and sends its
            // length, converted to centimetres, as the distance. The out flags of
            // TryGetArmSensorPosition are ignored, so whatever values they leave in posLeft and
            // posRight are sent.
            if (isCoilProConnected)
            {
                SmartGlovesNewtonRelations.TryGetArmSensorPosition(
                    newtonComponent.GetPairedSmartgloveLeft().device,
                    out var posLeft,
                    out _
                );

                SmartGlovesNewtonRelations.TryGetArmSensorPosition(
                    newtonComponent.GetPairedSmartgloveRight().device,
                    out var posRight,
                    out _
                );

                // Like the calibrated_* flags, these two invert the request's skip switches. The
                // auto-height flag follows skipCoil_Y.
                props.Add("calibrated_coil_pro", !input.skipCoil);
                props.Add("calibrated_coil_pro_auto_height", !input.skipCoil_Y);

                props.Add("coil_distance_smartglove_left_cm", posLeft.Magnitude().MetersToCm());
                props.Add("coil_distance_smartglove_right_cm", posRight.Magnitude().MetersToCm());
            }

            // Each paired device adds its input-device name and hub id under a part-specific
            // prefix. Unpaired parts add no keys at all, instead of adding null values.
            if (isBodyCapturePaired)
            {
                props.Add("body_device", bodyCapture.device.GetInputDevice().ToMixpanelFormat());
                props.Add("body_device_hub_id", bodyCapture.device.DeviceID);
            }

            if (isHandLeftPaired)
            {
                props.Add("hand_left_device", leftGlove.device.GetInputDevice().ToMixpanelFormat());
                props.Add("hand_left_device_hub_id", leftGlove.device.DeviceID);
            }

            if (isHandRightPaired)
            {
                props.Add("hand_right_device", rightGlove.device.GetInputDevice().ToMixpanelFormat());
                props.Add("hand_right_device_hub_id", rightGlove.device.DeviceID);
            }

            if (isFaceCapturePaired)
            {
                props.Add("face_capture_device", faceCapture.device.GetInputDevice().ToMixpanelFormat());
                props.Add("face_capture_device_hub_id", faceCapture.device.DeviceID);
            }

            _ = AddMixPanelTrackingEvent("actor_calibrated", props);
        }

        public void TrackGraphPanelToggle(bool graphPanelOpen)
        {
            _ = AddMixPanelTrackingEvent("graph_panel_toggled", new Dictionary<string, object>
            {
                {"graph_panel_shown", graphPanelOpen}
            });
        }

        /// <summary>
        /// Merges the clip and motion counts, the world-data properties and one property per export
        /// option into a single export event. Dictionary.Add throws on any key that occurs twice
        /// across these sources.
        /// </summary>
        public void TrackExportClips(MixpanelExportData data)
        {
            var props = new Dictionary<string, object>
            {
                { "clips_count", data.ClipsCount },
                { "motions_count", data.MotionsCount }
            };

            foreach (var keyValuePair in data.WorldData.ToMixpanelFormat())
            {
                props.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // This parses the options object's ToString output as "name: value" pairs separated by
            // ", ". For example, "fps: 60, format: fbx" gives fps=60 and format=fbx as strings.
            // Any entry without ": " makes nameValue[1] throw IndexOutOfRangeException.
            foreach (string optionProp in data.Options.ToString().Split(", "))
            {
                string[] nameValue = optionProp.Split(": ");
                props.Add(nameValue[0], nameValue[1]);
            }

            _ = AddMixPanelTrackingEvent("export", props);
        }

        public void TrackLiveStreamStart(MixpanelLivestreamingData data)
        {
            var props = new Dictionary<string, object>()
            {
                { "target", data.Target.ToMixpanelFormat() },
                { "live_scene", data.IsLiveScene }
            };

            foreach (var keyValuePair in data.WorldData.ToMixpanelFormat())
            {
                props.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // Only connections marked as included are counted and inspected. Excluded ones leave
            // no trace in the event.
            var includedConnections = data.ConnectionItems.Where(x => x.isIncluded).ToList();
            Dictionary<string, object> dataFormats = new();
            
            // The key is always "format", and TryAdd keeps an existing key. So only the first
            // included connection's format is recorded, and with no included connections
            // data_formats is an empty object.
            foreach (var connection in includedConnections)
            {
                dataFormats.TryAdd("format", connection.dataFormat.ToMixpanelFormat());
            }
            
            props.Add("active_connections", includedConnections.Count);
            // The nested dictionary is serialized as a nested JSON object inside event_properties.
            props.Add("data_formats", dataFormats);

            _ = AddMixPanelTrackingEvent("started_forwarding", props);
        }

        public void TrackLiveStreamStop(LiveStreamingTarget target)
        {
            _ = AddMixPanelTrackingEvent("stopped_forwarding", new Dictionary<string, object>()
            {
                { "target", target.ToMixpanelFormat() }
            });
        }

        public void TrackLiveStreamConnectionAdded(LiveStreamingTarget target)
        {
            _ = AddMixPanelTrackingEvent("livestream_connection_added", new Dictionary<string, object> 
            {
                { "target", target.ToMixpanelFormat() }
            });
        }

        public void TrackLiveStreamConnectionDeleted(LiveStreamingTarget target)
        {
            _ = AddMixPanelTrackingEvent("livestream_connection_deleted", new Dictionary<string, object>
            {
                { "target", target.ToMixpanelFormat() }
            });
        }

        /// <summary>
        /// A countdown of zero is reported as not used. For example, 3 gives countdown_used true
        /// and countdown_length 3, and 0 gives false and 0.
        /// </summary>
        public void TrackRecordingStarted(int countdownLength)
        {
            _ = AddMixPanelTrackingEvent("recording_started", new Dictionary<string, object>
            {
                { "countdown_used", countdownLength != 0 },
                { "countdown_length", countdownLength }
            });
        }

        /// <summary>
        /// Combines the player's duration, the clip count and the guid with the world data derived
        /// from the same player. World-data keys that repeat any of the five fixed keys make Add
        /// throw.
        /// </summary>
        public void TrackRecordingStopped(IClipPlayer clipPlayer, bool clipNameDefined, bool recordedInFolder)
        {
            var props = new Dictionary<string, object>
            {
                { "recording_duration", clipPlayer.GetDuration() },
                { "clip_name_defined", clipNameDefined },
                { "recorded_in_folder", recordedInFolder },
                { "clips_count", clipPlayer.GetClips().Count },
                { "clip_id", clipPlayer.guid }
            };

            foreach (var keyValuePair in MixpanelPropertiesBuilder.GetMixpanelWorldData(clipPlayer).ToMixpanelFormat())
            {
                props.Add(keyValuePair.Key, keyValuePair.Value);
            }

            _ = AddMixPanelTrackingEvent("recording_stopped", props);
        }

        /// <summary>
        /// The guid is sent as a string here, whereas TrackRecordingStopped passes the guid object
        /// and leaves its text form to the JSON serializer.
        /// </summary>
        public void TrackClipRecorded(AnimationClip clip)
        {
            var props = new Dictionary<string, object>
            {
                { "clip_id", clip.guid.ToString() },
                { "clip_duration", clip.GetDuration()},
            };

            foreach (var keyValuePair in MixpanelPropertiesBuilder.GetMixpanelWorldData(clip).ToMixpanelFormat())
            {
                props.Add(keyValuePair.Key, keyValuePair.Value);
            }
            
            // Actor clips add one filter_<name>_enabled flag per filter. For example, a filter key
            // "smoothing" becomes filter_smoothing_enabled. TryAdd keeps the first value if a name
            // repeats.
            if (clip is ActorClip actorClip)
            {
                foreach (KeyValuePair<string, bool> filter in MixpanelPropertiesBuilder.GetActorClipFilters(actorClip))
                {
                    props.TryAdd($"filter_{filter.Key}_enabled", filter.Value);
                }
                
                // Coil statistics are added only when a coil is attached. They use Add, so a
                // statistic key that collides with an earlier key throws.
                if(actorClip.IsCoilProAttached(out _))
                {
                    foreach ((string key, object value) in MixpanelPropertiesBuilder.GetCoilProStatistics(actorClip))
                    {
                        props.Add(key, value);
                    }
                }
            }

            // This is a separate type test from the ActorClip branch above, so a clip matching
            // both gets both sets of properties. TryAdd lets earlier keys win on a collision.
            if (clip is IActorClip faceClip)
            {
                foreach (KeyValuePair<string, object> filter in MixpanelPropertiesBuilder.GetActorClipFaceFilters(faceClip))
                {
                    props.TryAdd(filter.Key, filter.Value);
                }
            }

            _ = AddMixPanelTrackingEvent("clip_recorded", props);
        }

        public void TrackBoostModeToggled(bool isBoostModeOn)
        {
            AddMixPanelTrackingEvent("boost_mode_toggled", new Dictionary<string, object>
            {
                { "boost_mode_enabled", isBoostModeOn },
            });
        }

        /// <summary>
        /// Sends one connection event with hub identity, firmware, connection and error details.
        /// For a Smartsuit Pro device with an invalid glove pair, it then sends a second event
        /// through TrackSmartgloveInvalidPair.
        /// </summary>
        public void TrackLiveInputDeviceConnected(IDevice device)
        {
            var props = new Dictionary<string, object>
            {
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
                { "device_id", device.HubCpuID },
                { "device_hub_firmware", device.GetHubFirmwareVersion().ToString() },
                { "device_prod_assembly", device.HubProductionAssemblyNumber },
                { "device_hub_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber },
                { "connection_type", device.GetConnectionType().ToMixpanelFormat() },
                { "successfully_initialized", device.InitializedSuccessfully},
            };

            // Add sensor firmware version
            if (device.TryGetSensorData(out var sensorData))
            {
                // Only the oldest sensor firmware is reported. The key is omitted entirely when
                // there is no sensor data or no firmware can be determined.
                if (sensorData.TryGetOldestSensorFirmware(out FirmwareVersion sensorFirmware, false))
                {
                    props.Add("device_sensor_firmware", sensorFirmware.ToString());
                }
            }

            // has_error is always present, but error_type appears only when it is true, so events
            // without errors carry no error type.
            props.Add("has_error", device.HasError);
            if(device.HasError)
            {
                props.Add("error_type", device.ErrorType.ToMixpanelFormat());
            }

            AddMixPanelTrackingEvent("live_input_device_connected", props);

            // This check runs after the connection event has been started. The invalid-pair event,
            // which also writes a warning to the log, therefore follows the connection event.
            if (device is ISmartsuitProDevice smartsuitProDevice && DeviceLibraryHelper.HasInvalidSmartglovesPair(smartsuitProDevice, out var invalidLeftDevice, out var invalidRightDevice))
            {
                TrackSmartgloveInvalidPair(invalidLeftDevice, invalidRightDevice);
            }
        }

        /// <summary>
        /// Works from the UI-side live input, not the device object. It reports whether a coil is
        /// attached and, separately, whether that coil has a signal.
        /// </summary>
        public void TrackLiveActionConnected(UILiveInput liveInput)
        {
            var props = new Dictionary<string, object>
            {
                { "device", liveInput.InputDevice.ToMixpanelFormat() },
                { "device_type", liveInput.DeviceType.ToMixpanelFormat() },
                { "coil_attached", liveInput.HasAttachedCoilPro },
                { "coil_connected", liveInput.HasAttachedCoilProSignal }
            };

            _ = AddMixPanelTrackingEvent("live_action_connected", props);
        }

        public void TrackLiveInputDevicePaired(BaseLiveInputComponent liveInputComponent)
        {
            var props = new Dictionary<string, object>
            {
                { "device_hub_id", liveInputComponent.DeviceID },
                { "device", liveInputComponent.GetInputDevice().ToMixpanelFormat() },
                { "device_type", liveInputComponent.GetInputDeviceType().ToMixpanelFormat() } };

            AddMixPanelTrackingEvent("live_input_device_paired", props);
        }

        public void TrackAssetVisibilityChanged(EntityType entityType, EntityVisibilityState visibilityFrom, EntityVisibilityState visibilityTo)
        {
            var props = new Dictionary<string, object>
            {
                { "asset_type", entityType.ToMixpanelFormat() },
                { "changed_from", visibilityFrom.ToMixpanelFormat() },
                { "changed_to", visibilityTo.ToMixpanelFormat() }
            };

            _ = AddMixPanelTrackingEvent("asset_visibility_changed", props);
        }

        public void TrackMeshVisibilityChanged(EntityType entityType, MeshVisibilityState visibilityFrom, MeshVisibilityState visibilityTo)
        {
            var props = new Dictionary<string, object>
            {
                { "asset_type", entityType.ToMixpanelFormat() },
                { "changed_from", visibilityFrom.ToMixpanelFormat() },
                { "changed_to", visibilityTo.ToMixpanelFormat() }
            };

            _ = AddMixPanelTrackingEvent("mesh_visibility_changed", props);
        }

        /// <summary>
        /// Unlike most device events, the device and type here are display names, taken with
        /// GetInputDevice…DisplayName rather than the Mixpanel formatter.
        /// </summary>
        public void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled, BaseLiveInputComponent inputDevice)
        {
            _ = AddMixPanelTrackingEvent("actor_body_filter_toggled", new Dictionary<string, object>()
            {
                { "filter_type", filterType.ToMixpanelFormat() },
                { "enabled", enabled },
                { "device_type", inputDevice.GetInputDeviceTypeDisplayName() },
                { "device", inputDevice.GetInputDeviceDisplayName(false) },
            });
        }

        public void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled, BaseLiveInputComponent inputDevice)
        {
            _ = AddMixPanelTrackingEvent("actor_hand_filter_toggled", new Dictionary<string, object>()
            {
                { "filter_type", filterType.ToMixpanelFormat() },
                { "enabled", enabled },
                { "device_type", inputDevice.GetInputDeviceTypeDisplayName() },
                { "device", inputDevice.GetInputDeviceDisplayName(false) },
            });
        }

        /// <summary>
        /// The network name and password in the settings input are not sent; only the security
        /// type, band and DHCP mode are. The customNetworkName argument is not used in the
        /// properties.
        /// </summary>
        public void TrackWifiSettingsApplied(IUSBDevice device, NetworkSettingsInput networkSettingsInput, bool customNetworkName)
        {
            var props = new Dictionary<string, object>
            {
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
                { "device_displayname", device.GetDisplayName() },
                { "security_type", networkSettingsInput.SecurityType.ToMixpanelFormat() },
                { "frequency_band", networkSettingsInput.RsiBand.ToMixpanelFormat() },
                { "dhcp_mode", networkSettingsInput.DhcpMode.ToMixpanelFormat() },
                { "device_id", device.HubCpuID },
                { "device_hub_firmware", device.GetHubFirmwareVersion().ToString() },
                { "device_prod_assembly", device.HubProductionAssemblyNumber },
                { "device_hub_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber },
            };

            _ = AddMixPanelTrackingEvent("wifi_settings_applied", props);
        }

        /// <summary>
        /// One method serves two events: isUpgrade picks firmware_upgrade_requested, otherwise
        /// firmware_reinstall_requested.
        /// </summary>
        public void TrackHubFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade)
        {
            string name = isUpgrade
                ? "firmware_upgrade_requested"
                : "firmware_reinstall_requested";
            
            var props = new Dictionary<string, object>
            {
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
            };

            _ = AddMixPanelTrackingEvent(name, props);
        }

        /// <summary>
        /// Same split as the hub variant, with sensor_-prefixed event names.
        /// </summary>
        public void TrackSensorFirmwareUpdateRequested(IUSBDevice device, bool isUpgrade)
        {
            string name = isUpgrade
                ? "sensor_firmware_upgrade_requested"
                : "sensor_firmware_reinstall_requested";

            var props = new Dictionary<string, object>
            {
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
            };

            _ = AddMixPanelTrackingEvent(name, props);
        }

        /// <summary>
        /// Adds a from/to block for the hub and for the sensors only when that side was updated. If
        /// neither was, the event carries just the device identity.
        /// </summary>
        public void TrackFirmwareUpdated(IUSBDevice device, bool hubFwUpdated, FirmwareVersion hubFwFrom, FirmwareVersion hubFwTo, bool sensorFwUpdated, FirmwareVersion sensorFwFrom, FirmwareVersion sensorFwTo)
        {
            var props = new Dictionary<string, object>
            {
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat() },
            };

            if (hubFwUpdated)
            {
                props.TryAdd("firmware_version_from", hubFwFrom.ToString());
                props.TryAdd("firmware_version_to", hubFwTo.ToString());
                // Equal versions count as a reinstall. Upgrade is simply the negation, so any
                // change of version, in either direction, is reported as firmware_upgrade true.
                // For example, 1.2.0 to 1.2.0 gives reinstall true and upgrade false.
                props.TryAdd("firmware_reinstall", hubFwFrom.Equals(hubFwTo));
                props.TryAdd("firmware_upgrade", !hubFwFrom.Equals(hubFwTo));
            }
            
            if (sensorFwUpdated)
            {
                props.TryAdd("sensor_firmware_version_from", sensorFwFrom.ToString());
                props.TryAdd("sensor_firmware_version_to", sensorFwTo.ToString());
                props.TryAdd("sensor_firmware_reinstall", sensorFwFrom.Equals(sensorFwTo));
                props.TryAdd("sensor_firmware_upgrade", !sensorFwFrom.Equals(sensorFwTo));
            }

            var eventName = "firmware_update_performed";

            AddMixPanelTrackingEvent(eventName, props);
        }

        public void TrackPaywallModalShown(PaywallModalType modalType, string source)
        {
            var props = new Dictionary<string, object>
            {
                { "modal_type", modalType.ToMixpanelFormat() },
                { "source", source }
            };

            AddMixPanelTrackingEvent("paywall_modal_shown", props);
        }

        public void TrackPaywallModalUserAction(string action, PaywallModalType modalType)
        {
            var props = new Dictionary<string, object>
            {
                { "user_action", action },
                { "modal_type", modalType.ToMixpanelFormat() }
            };

            AddMixPanelTrackingEvent("paywall_modal_user_action", props);
        }

        /// <summary>
        /// The error message is sent even when the result is true, so it may be null or empty in
        /// successful events.
        /// </summary>
        public void TrackFaceCaptureTrialActivated(bool result, string errorMessage)
        {
            var props = new Dictionary<string, object>
            {
                { "result", result },
                { "error_message", errorMessage}
            };

            AddMixPanelTrackingEvent("face_capture_trial_activation", props);
        }

        public void TrackUpgradeButtonClicked(string sourcePanel)
        {
            var props = new Dictionary<string, object>
            {
                { "ui_panel_source", sourcePanel}
            };

            AddMixPanelTrackingEvent("upgrade_plan_clicked", props);
        }

        /// <summary>
        /// The project id object is handed to the JSON serializer as it is, so its JSON form
        /// decides what appears in the event.
        /// </summary>
        public void TrackDashboardProjectViewed(ProjectId projectId)
        {
            var props = new Dictionary<string, object>
            {
                { "project_id", projectId }
            };

            AddMixPanelTrackingEvent("project_opened", props);
        }

        public void TrackDashboardProjectCreated()
        {
        }

        public void TrackDashboardProjectDeleted()
        {
        }

        public void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource)
        {
            var props = new Dictionary<string, object>
            {
                { "project_id", projectId},
                { "scene_id", sceneId },
                { "opened_source", openedSource.ToMixpanelFormat()}
            };

            AddMixPanelTrackingEvent("scene_opened", props);
        }

        public void TrackDashboardSceneCreated()
        {
        }

        public void TrackDashboardSceneDeleted()
        {
        }

        public void TrackDashboardHomePromoTileClicked(string promoName, string url)
        {
            var props = new Dictionary<string, object>
            {
                { "promo_name", promoName },
                { "url", url }
            };

            AddMixPanelTrackingEvent("dashboard_home_promotile_clicked", props);
        }

        public void TrackDashboardTeamDropdownButtonClicked(string buttonClicked)
        {
            var props = new Dictionary<string, object>
            {
                { "button_clicked", buttonClicked }
            };

            AddMixPanelTrackingEvent("team_dropdown_button_clicked", props);
        }

        public void TrackWhatsNewEntryClicked(string version, string url)
        {
            var props = new Dictionary<string, object>
            {
                { "version", version },
                { "url", url }
            };

            AddMixPanelTrackingEvent("whats_new_entry_clicked", props);
        }

        /// <summary>
        /// Start and end are sent in seconds, converted from the range's stored time values.
        /// </summary>
        public void TrackClipVisibleRangeChanged(Guid clipGuid, TimeRangeLong visibleArea)
        {
            var props = new Dictionary<string, object>
            {
                { "clip_guid", clipGuid },
                { "start_time_sec", visibleArea.start.GetSeconds() },
                { "end_time_sec", visibleArea.end.GetSeconds() }
            };

            AddMixPanelTrackingEvent("visible_range_changed", props);
        }

        /// <summary>
        /// moved_forward compares start frames, so an unchanged start reports false even if the end
        /// moved. The times sent are those of the new range.
        /// </summary>
        public void TrackClipLayerMoved(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
            var props = new Dictionary<string, object>
            {
                { "clip_guid", clipGuid },
                { "moved_forward", newRange.start.GetFrame() > oldRange.start.GetFrame() },
                { "start_time_sec", newRange.start.GetSeconds() },
                { "end_time_sec", newRange.end.GetSeconds() }
            };

            AddMixPanelTrackingEvent("clip_layer_moved", props);
        }

        /// <summary>
        /// range_change is the new duration minus the old, in seconds. For example, 4 s resized to
        /// 6 s gives range_increased true and range_change 2, and shrinking gives a negative value.
        /// </summary>
        public void TrackClipLayerResized(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
            var props = new Dictionary<string, object>
            {
                { "clip_guid", clipGuid },
                { "range_increased", newRange.nonNegativeDuration > oldRange.nonNegativeDuration },
                { "range_change", newRange.nonNegativeDuration.GetSeconds() - oldRange.nonNegativeDuration.GetSeconds() },
                { "start_time_sec", newRange.start.GetSeconds() },
                { "end_time_sec", newRange.end.GetSeconds() }
            };

            AddMixPanelTrackingEvent("clip_layer_resized", props);
        }

        /// <summary>
        /// Copies every survey answer into the survey event and turns blank answers into null. Each
        /// numeric answer under an nps key also produces its own user_nps event before the survey
        /// event is sent.
        /// </summary>
        public void TrackUserRatingSurvey(Dictionary<string, string> answers, UserRatingActions trigger)
        {
            var props = new Dictionary<string, object>();
            foreach (var answer in answers)
            {
                string value = string.IsNullOrWhiteSpace(answer.Value) ? null : answer.Value;
                props.Add(answer.Key, value);

                // The match is a substring test, so any key containing "nps" counts. For example,
                // "nps_score": "9" sends user_nps with score 9. A non-numeric answer under such a
                // key only appears in the survey event.
                if (answer.Key.Contains("nps") && int.TryParse(answer.Value, out var npsScore))
                {
                    AddMixPanelTrackingEvent("user_nps", new Dictionary<string, object>
                    {
                        { "score", npsScore },
                        { "trigger", trigger.ToMixpanelFormat() }
                    });
                }
            }

            // trigger is added after the answers with Add, so an answers dictionary that already
            // holds a "trigger" key makes this throw.
            props.Add("trigger", trigger.ToMixpanelFormat());

            AddMixPanelTrackingEvent("user_rating_survey", props);
        }

        public void TrackCommandAPICalled(string functionCalled)
        {
            AddMixPanelTrackingEvent("command_api_called", new Dictionary<string, object>
            {
                { "function_called", functionCalled },
            });
        }

        public void TrackShortcutActionFired(string shortcutActionName)
        {
            AddMixPanelTrackingEvent("shortcut_action_fired", new Dictionary<string, object>
            {
                { "shortcut_action_name", shortcutActionName },
            });
        }

        public void TrackOnboardingButtonClicked(string onboardingButton)
        {
            AddMixPanelTrackingEvent("onboarding_button_clicked", new Dictionary<string, object>
            {
                { "button_clicked", onboardingButton }
            });
        }

        public void TrackHeaderUserDropdownButtonClicked(string buttonClicked)
        {
            AddMixPanelTrackingEvent("user_dropdown_button_clicked", new Dictionary<string, object>
            {
                { "button_clicked", buttonClicked }
            });
        }

        public void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked)
        {
            AddMixPanelTrackingEvent("help_and_support_button_clicked", new Dictionary<string, object>
            {
                { "button_clicked", buttonClicked }
            });
        }

        public void TrackHelpLinkClicked(HelpArticles helpArticle, string helpUrl)
        {
            AddMixPanelTrackingEvent("help_link_clicked", new Dictionary<string, object>
            {
                { "help_name", helpArticle.ToMixpanelFormat() },
                { "help_url", helpUrl }
            });
        }

        public void TrackClipFolderDeleted(bool alsoDeleteContent)
        {
            AddMixPanelTrackingEvent("clip_folder_deleted", new Dictionary<string, object>()
            {
                {"folder_content_also_deleted", alsoDeleteContent},
            });
        }

        public void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder)
        {
            AddMixPanelTrackingEvent("clip_folder_moved", new Dictionary<string, object>()
            {
                {"moved_from_folder", movedFromFolder},
                {"moved_to_folder", movedIntoFolder}
            });
        }

        public void TrackElevationTrackingSnapspacingToggled(bool enabled)
        {
            AddMixPanelTrackingEvent("elevation_tracking_snapspacing_toggled", new Dictionary<string, object>()
            {
                { "changed_to", enabled }
            });
        }

        public void TrackElevationTrackingSnapspacingValueChanged(float stepHeight)
        {
            AddMixPanelTrackingEvent("elevation_tracking_snapspacing_value_changed", new Dictionary<string, object>()
            {
                { "changed_to_cm", stepHeight }
            });
        }

        /// <summary>
        /// The rating is sent as the text positive or negative, with the clip's world data merged
        /// in through Add.
        /// </summary>
        public void TrackRecordedClipRating(IClipPlayer clipPlayer, bool positiveRating)
        {
            var props = new Dictionary<string, object>
            {
                { "clip_id", clipPlayer.guid.ToString() },
                { "rating", positiveRating ? "positive" : "negative"},
                { "recording_duration", clipPlayer.GetDuration() }
            };

            foreach (var keyValuePair in MixpanelPropertiesBuilder.GetMixpanelWorldData(clipPlayer).ToMixpanelFormat())
            {
                props.Add(keyValuePair.Key, keyValuePair.Value);
            }

            _ = AddMixPanelTrackingEvent("recorded_clip_rated", props);
        }

        public void TrackSampleSceneCopied(string sceneName)
        {
            // Normalizes the name for analytics. For example, "Dance Battle?" becomes
            // "dance_battle": lower-case, spaces turned into underscores and question marks
            // removed.
            string formattedName = sceneName.ToLowerInvariant().Replace(" ", "_").Replace("?", "");
            AddMixPanelTrackingEvent("sample_scene_copied", new Dictionary<string, object>()
            {
                {"sample_scene_name", formattedName}
            });
        }

        /// <summary>
        /// A caller-supplied dictionary is filled in place and becomes the event's extra
        /// properties. It must not already contain the error keys, because they are added with Add.
        /// </summary>
        public void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex, Dictionary<string, object> props = null)
        {
            props ??= new Dictionary<string, object>();
            // Format "D" writes the code as decimal digits, while error_code_name carries its
            // formatted name. Both are sent so the two can be matched up.
            props.Add("error_code", errorMessage.ErrorCode.ToString("D"));
            props.Add("error_code_name", errorMessage.ErrorCode.ToMixpanelFormat());
            props.Add("error_title", errorMessage.ErrorTitle);
            props.AppendExceptionProperties(ex);
            AddMixPanelTrackingEvent("error_popup_shown", props);
        }

        public void TrackUSBCommandError(USBCommandException exception)
        {
            // Maps the exception's result code and code type to a title and code before building
            // the properties. The exception itself is then appended by the same helper used for
            // popups.
            USBCommandErrorInfo info = USBErrorCodes.GetErrorInfo(exception.resultCode, exception.errorCodeType);
            var props = new Dictionary<string, object> {
                { "usb_error_code", info.errorCode.ToString("D")},
                { "usb_error_title", info.title},
            };
            props.AppendExceptionProperties(exception);
            AddMixPanelTrackingEvent("usb_command_error", props);
        }

        /// <summary>
        /// The error URL is included only when it has visible text. A null, empty or whitespace URL
        /// omits the key.
        /// </summary>
        public void TrackErrorMessageButtonPressed(string errorCode, string buttonType, string errorUrl = null)
        {
            Dictionary<string, object> props = new Dictionary<string, object>() {
                { "error_code", errorCode },
                { "button_type", buttonType },
            };

            if (!string.IsNullOrWhiteSpace(errorUrl))
            {
                props.Add("error_url", errorUrl);
            }

            AddMixPanelTrackingEvent("error_popup_button_pressed", props);
        }

        /// <summary>
        /// Only the length of the new custom name is sent, never the name itself. A null CustomName
        /// makes .Length throw.
        /// </summary>
        public void TrackDeviceRenamed(IDevice device)
        {
            AddMixPanelTrackingEvent("device_renamed", new Dictionary<string, object>
            {
                { "name_length", device.CustomName.Length },
                { "device_connection", device.GetConnectionType().ToMixpanelFormat() },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_type", device.GetInputDeviceType().ToMixpanelFormat()}
            });
        }

        /// <summary>
        /// The asset type comes from AssetType for an RmpAsset and otherwise from the runtime
        /// type's name. The innermost exception, or null when error is null, is passed to the
        /// exception helper.
        /// </summary>
        public void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error)
        {
            var props = new Dictionary<string, object>();
            props.Add("asset_type", assetBase is RmpAsset asset ? asset.AssetType.ToString() : assetBase.GetType().Name);
            props.AppendExceptionProperties(error?.GetBaseException());
            AddMixPanelTrackingEvent("sync_error", props);
        }
        
        /// <summary>
        /// This is the only event sent with sampledEvent = true, so some of these timing events are
        /// dropped before any properties are built.
        /// </summary>
        public void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult)
        {
            AddMixPanelTrackingEvent("sync_time_taken", new Dictionary<string, object>
            {
                { "sync_duration_in_milliseconds", timeTakenInMillis},
                { "sync_operation", syncOperation},
                { "sync_result", syncResult ? "SUCCESS" : "ERROR"}
            }, false, true);
        }

        public void TrackLibraryTextSearchUsed(string query, int resultAmount, LibraryType libraryType)
        {
            AddMixPanelTrackingEvent("library_text_search_used", new Dictionary<string, object>
            {
                { "search_type", libraryType.ToMixpanelFormat() },
                { "query", query },
                { "result_amount", resultAmount },
            });
        }

        public void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName, LibraryType libraryType)
        {
            AddMixPanelTrackingEvent("library_search_filter_changed", new Dictionary<string, object>
            {
                { "search_type", libraryType.ToMixpanelFormat() },
                { "toggle_state", toggledOn},
                { "filter_category", filterCategory },
                { "filter_name", filterName },
            });
        }

        /// <summary>
        /// Starts from the builder's property dictionary for the asset and adds the library type
        /// only when one is given.
        /// </summary>
        public void TrackLibraryAssetViewed(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData, string libraryType)
        {
            var props = MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData);

            if (libraryType != null)
            {
                props.Add("motion_library_asset_type", libraryType);
            }

            AddMixPanelTrackingEvent("library_asset_viewed", props);
        }

        public void TrackLibraryAssetDownloaded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent("library_asset_downloaded", MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        public void TrackMotionLibraryPublisherPageViewed(string publisher)
        {
            AddMixPanelTrackingEvent("motion_library_publisher_page_viewed", new Dictionary<string, object>
            {
                { "publisher", publisher }
            });
        }

        public void TrackMotionLibraryCategoryViewed(string category)
        {
            AddMixPanelTrackingEvent("motion_library_category_viewed", new Dictionary<string, object>
            {
                { "category", category }
            });
        }

        public void TrackCartItemAdded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent("cart_item_added", MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        public void TrackCartItemRemoved(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent("cart_item_removed", MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        /// <summary>
        /// Sends one summary event with the item count and total price, then one
        /// motion_library_asset_purchased event per item, in list order. An empty list still sends
        /// the summary with count 0.
        /// </summary>
        public void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice)
        {
            var props = new Dictionary<string, object>
            {
                { "count", purchasedItems.Count },
                { "total_price", totalPrice},
            };

            AddMixPanelTrackingEvent("cart_items_purchased", props);
            
            foreach (var purchasedItem in purchasedItems)
            {
                TrackMotionLibraryAssetPurchased(purchasedItem.molibAssetMetaData);
            }
        }

        /// <summary>
        /// Private, because it is reached only through the purchase summary.
        /// </summary>
        private void TrackMotionLibraryAssetPurchased(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            AddMixPanelTrackingEvent("motion_library_asset_purchased", MixpanelPropertiesBuilder.GetMixpanelProperties(assetMetaData));
        }

        /// <summary>
        /// Sends Live Production Metric event to Mixpanel
        /// </summary>
        public async Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties)
        {
            // Passing isLpm skips the merge with base, context and device properties, so the
            // caller's dictionary is serialized exactly as given. With null it is serialized as
            // JSON null.
            await AddMixPanelTrackingEvent(eventName, eventProperties, isLpm:true);
        }

        /// <summary>
        /// Public, and also called from TrackLiveInputDeviceConnected. It logs a warning with both
        /// gloves' log info before sending their identities, with a flag for each that marks an
        /// integrated glove.
        /// </summary>
        public void TrackSmartgloveInvalidPair(ISmartgloveDevice leftSg, ISmartgloveDevice rightSg)
        {
            _logger.Warning("Invalid Smartglove pair detected! {LeftSmartglove} - {RightSmartglove}", leftSg.GetLogInfo(), rightSg.GetLogInfo());
            
            var props = new Dictionary<string, object>
            {
                { "smartglove_left_id", leftSg.HubCpuID },
                { "smartglove_left_hub_firmware", leftSg.GetHubFirmwareVersion().ToString() },
                { "smartglove_left_prod_assembly", leftSg.HubProductionAssemblyNumber },
                { "smartglove_left_hub_id", leftSg.DeviceID },
                { "smartglove_left_serial_number", leftSg.HubSerialNumber },
                { "smartglove_left_integrated_glove", leftSg is IIntegratedSmartgloveDevice },
                { "smartglove_right_id", rightSg.HubCpuID },
                { "smartglove_right_hub_firmware", rightSg.GetHubFirmwareVersion().ToString() },
                { "smartglove_right_prod_assembly", rightSg.HubProductionAssemblyNumber },
                { "smartglove_right_hub_id", rightSg.DeviceID },
                { "smartglove_right_serial_number", rightSg.HubSerialNumber },
                { "smartglove_right_integrated_glove", rightSg is IIntegratedSmartgloveDevice },
            };

            AddMixPanelTrackingEvent("invalid_smartglove_pair", props);
        }

        public void TrackCharacterImportAttempted(
            int fileSizeMb,
            int filePolygonCount,
            string bonemapFormat,
            bool hasTexture,
            string failureReason = null
            )
        {
            // Success is inferred from the failure reason alone: null, empty or whitespace means
            // success. Otherwise failure_reason is attached.
            bool importSucceeded = string.IsNullOrWhiteSpace(failureReason);
            var props = new Dictionary<string, object>
            {
                { "import_succeeded", importSucceeded },
                { "file_size_mb", fileSizeMb },
                { "file_polygon_count", filePolygonCount },
                { "bonemap_format", bonemapFormat },
                { "has_texture", hasTexture },
            };

            if (!importSucceeded)
            {
                props.Add("failure_reason", failureReason);
            }

            AddMixPanelTrackingEvent("character_import_attempt", props);
        }

        public void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled)
        {
            AddMixPanelTrackingEvent("retargeting_option_updated", new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "enabled", enabled }
            });
        }

        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value)
        {
            AddMixPanelTrackingEvent("retargeting_option_configured", new Dictionary<string, object>
            {
                { "retargeting_option", retargetingConfiguration.ToMixpanelFormat() },
                { "value", value }
            });
        }

        public void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid)
        {
            AddMixPanelTrackingEvent("actor_character_retargeted", new Dictionary<string, object>
            {
                { "actor_guid", actorGuid },
                { "character_guid", characterGuid }
            });
        }

        public void TrackEntityTransformChanged(EntityType entityType, TransformType transformType)
        {
            AddMixPanelTrackingEvent("entity_transform_changed", new Dictionary<string, object>
            {
                {"entity_type", entityType.ToMixpanelFormat()},
                {"transform_type", transformType.ToMixpanelFormat()},
            });
        }

        public void TrackPaginatedModalShown(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
            AddMixPanelTrackingEvent("paginated_modal_shown", new Dictionary<string, object>
            {
                {"modal_name", panel.ToMixpanelFormat()},
                {"page_name", page.MixpanelName},
            });
        }

        public void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel, PaginatedModalPage page)
        {
            AddMixPanelTrackingEvent("paginated_modal_button_clicked", new Dictionary<string, object>
            {
                {"modal_name", panel.ToMixpanelFormat()},
                {"page_name", page.MixpanelName},
                {"button_url", page.GetUrl()}
            });
        }

        public void TrackPaginatedModalPageChanged(FloatingPanelIdentity panel, PaginatedModalPage newPage, int fromPageNumber, int toPageNumber)
        {
            AddMixPanelTrackingEvent("paginated_modal_page_changed", new Dictionary<string, object>
            {
                {"modal_name", panel.ToMixpanelFormat()},
                {"page_name", newPage.MixpanelName},
                {"page_from", fromPageNumber},
                {"page_to", toPageNumber},
            });
        }

        public void TrackCoilProUseCustomHeightToggled(bool useCustomHeight)
        {
            AddMixPanelTrackingEvent("coil_pro_use_custom_height_toggled", new Dictionary<string, object>
            {
                {"enabled", useCustomHeight}
            });
        }

        public void TrackCoilProCustomHeightValueChanged(float customHeightValueCm)
        {
            AddMixPanelTrackingEvent("coil_pro_custom_height_value_changed", new Dictionary<string, object>
            {
                {"height_cm", customHeightValueCm}
            });
        }

        public void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible)
        {
            AddMixPanelTrackingEvent("coil_pro_capture_space_visibility_toggled", new Dictionary<string, object>
            {
                {"visible", isVisible}
            });
        }

        public void TrackCoilProCeilingMountedToggled(bool isCeilingMounted)
        {
            AddMixPanelTrackingEvent("coil_pro_ceiling_mounted_toggled", new Dictionary<string, object>
            {
                {"ceiling_mounted", isCeilingMounted}
            });
        }

        public void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_filter_toggled", new Dictionary<string, object>()
            {
                { "filter_type", faceFilter.ToMixpanelFormat() },
                { "enabled", enabled },
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_id", device.DeviceID},
            });
        }

        /// <summary>
        /// Both values are sent as strings with two decimals. For example, 0.5 to 0.756 is sent as
        /// "0.50" and "0.76".
        /// </summary>
        public void TrackFaceModifierValueChanged(ActorFaceModifiers faceModifier, float valueFrom, float valueTo, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_modifier_value_changed", new Dictionary<string, object>()
            {
                { "modifier_type", faceModifier.ToMixpanelFormat() },
                { "changed_from", valueFrom.ToString(MIXPANEL_FLOAT_TO_STRING)},
                { "changed_to", valueTo.ToString(MIXPANEL_FLOAT_TO_STRING)},
                { "device", device.GetInputDevice().ToMixpanelFormat() },
                { "device_id", device.DeviceID},
            });
        }

        public void TrackFaceFilterValuesReset(ActorFaceFilters faceFilter, IInputDevice device)
        {
            AddMixPanelTrackingEvent("actor_face_modifiers_reset", new Dictionary<string, object>()
            {
                { "filter_type", faceFilter.ToMixpanelFormat() },
                { "device_id", device.DeviceID},
                { "device",  device.GetInputDevice().ToMixpanelFormat() }
            });
        }

        public void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue)
        {
            AddMixPanelTrackingEvent("studio_settings_changed", new Dictionary<string, object>()
            {
                { "setting", setting.ToMixpanelFormat() },
                { "changed_to", newSettingsValue},
            });
        }

        public void TrackMocopiPortChanged(UpdateType changeType)
        {
            AddMixPanelTrackingEvent("mocopi_ports_changed", new Dictionary<string, object>()
            {
                { "change_type", changeType.ToMixpanelFormat() },
            });
        }

        public void TrackGenericPopupShown(GenericPopups popup)
        {
            AddMixPanelTrackingEvent("generic_popup_shown", new Dictionary<string, object>()
            {
                { "popup", popup.ToMixpanelFormat() },
            });
        }

        public void TrackGenericPopupButtonClicked(GenericPopups popup)
        {
            AddMixPanelTrackingEvent("generic_popup_button_clicked", new Dictionary<string, object>()
            {
                { "popup", popup.ToMixpanelFormat() },
            });
        }

        /// <summary>
        /// Central sender for every event. It may drop a sampled event, builds the merged
        /// properties for non-LPM events, wraps everything in an RmpMixpanelInput and awaits the
        /// runtime publisher. The Task returned is what awaiting callers wait on.
        /// </summary>
        private async Task AddMixPanelTrackingEvent(
            string eventName,
            Dictionary<string, object> props = null,
            bool isLpm = false,
            bool sampledEvent = false
        )
        {
            // Next(0, 100) returns 0–99, and the event is dropped when the value is at or below
            // the threshold. With the threshold at 10, the eleven values 0–10 drop the event and
            // 89 of 100 values send it.
            if (sampledEvent && _random.Next(0, 100) <= SAMPLED_EVENT_PERCENTAGE)
            {
                return;
            }

            // LPM events bypass the merge, so they carry none of the base, context or device
            // properties. All other events, including those passed null props, get the full merged
            // set.
            if (!isLpm)
            {
                props = PrepareInputPropertiesDict(props);
            }

            // The distinct id is read from the runtime at send time, not cached, so each event
            // uses whatever id the runtime holds at that moment.
            RmpMixpanelInput input = new RmpMixpanelInput
            {
                event_name = eventName,
                is_lpm = isLpm,
                distinct_id = StudioRuntimeUnity.GetMixpanelDistinctId(),
                client_id = _clientID,
                event_properties = JsonConvert.SerializeObject(props),
            };
            // Any exception from the publisher surfaces through this task. Callers that discard
            // the task never observe it.
            await StudioRuntimeUnity.mixpanelEventPublisher.SendMixPanelEvent(input);
        }

        /// <summary>
        /// Builds the per-event dictionary in a fixed order: a copy of the base properties, then
        /// context properties, then connected-device properties, then each extra property through
        /// TryAddProperty. Extra keys are therefore handled after all the shared ones are in place.
        /// </summary>
        private Dictionary<string, object> PrepareInputPropertiesDict(Dictionary<string, object> extraProps = null)
        {
            // Copying into a new dictionary keeps _baseProps unchanged across events; the values
            // themselves are shared references.
            Dictionary<string, object> props = new Dictionary<string, object>(_baseProps);
            MixpanelPropertiesBuilder.AppendBaseContextProperties(props);
            MixpanelPropertiesBuilder.AppendConnectedDevicesProperties(props);

            if (extraProps != null)
            {
                foreach (var keyValuePair in extraProps)
                {
                    MixpanelPropertiesBuilder.TryAddProperty(props, keyValuePair.Key, keyValuePair.Value);
                }
            }

            return props;
        }
    }
}
