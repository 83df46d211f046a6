/*
 * Builds the property dictionaries sent with Mixpanel analytics events: platform and session
 * context, connected hardware, exception details, entity and device counts for a world or clip
 * player, glove sensor statistics from recorded curves, face filter settings and motion library
 * asset metadata. Every Append method writes into a dictionary the caller owns through
 * TryAddProperty, which keeps the first value for a key and logs an error on a repeat, so keys
 * must stay distinct across all Append calls for one event. Counting goes through AddOne, AddCount
 * and MergeIntDictionaries, and the entity counts are keyed by the KEY_ constants that both
 * GetMixpanelWorldData overloads read back. Enums become property text through ToMixpanelFormat.
 */
using Assets.Studio2.Scripts.UI;
using DeviceLibrary.Enums;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Enums;
using Entities.Helper;
using Entities.LiveStreamFrames;
using Entities.Persistence.IWorld;
using EntityTypes.Enums;
using JalvorixSession.models;
using GarmeDor.util;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using static Studio2.Scripts.Managers.UiContextManager;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Static so that its helpers can be extension methods on dictionaries, devices, clips, worlds
    /// and enums; it holds no per-event state, and callers pass in the dictionary being filled.
    /// </summary>
    public static class MixpanelPropertiesBuilder
    {
        private static ILogger s_logger = Logger.GetLogger();

        /// <summary>
        /// Used for both ends of a stack trace, so one exception can contribute up to twice this
        /// many lines (five from the top and five from the bottom).
        /// </summary>
        private const int STACKTRACE_LINES_TO_TRACK = 5;

        /// <summary>
        /// These three keys are written by GetEntityTypeCount and read back by both
        /// GetMixpanelWorldData overloads, so a key renamed here changes both sides together; a key
        /// with no entries reads as 0.
        /// </summary>
        private const string KEY_ACTORS = "actors";
        private const string KEY_RETARGED_CHARACTERS = "characters";
        private const string KEY_COIL_ACTORS = "coil_actors";

        /// <summary>
        /// Adds static device and build facts; it uses TryAddProperty, so calling it twice on one
        /// dictionary logs duplicate-key errors and keeps the first values.
        /// </summary>
        public static void AppendPlatformProperties(Dictionary<string, object> baseProps, SystemInfo systemInfo)
        {
            TryAddProperty(baseProps, "$app_build_number", BuildVersionFileReader.VersionRevision);
            TryAddProperty(baseProps, "$app_version", BuildVersionFileReader.VersionWithoutRevision);
            // Keeps the text before the first space as the OS name, e.g. "Windows 10" gives
            // "Windows"; the operating system string must contain a space.
            TryAddProperty(baseProps, "$os", systemInfo.OperatingSystem.Substring(0, systemInfo.OperatingSystem.IndexOf(" ", StringComparison.Ordinal)));
            TryAddProperty(baseProps, "$os_version", systemInfo.OperatingSystem);
            TryAddProperty(baseProps, "mp_country_code", RegionInfo.CurrentRegion.TwoLetterISORegionName);
            TryAddProperty(baseProps, "$screen_height", systemInfo.CurrentResolutionHeight);
            TryAddProperty(baseProps, "$screen_width", systemInfo.CurrentResolutionWidth);
            TryAddProperty(baseProps, "$screen_dpi", systemInfo.Dpi);
            TryAddProperty(baseProps, "mp_lib", "unity");
            TryAddProperty(baseProps, "os_language", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            TryAddProperty(baseProps, "mac_address", MacAddress.GetMostReliableMAC());
            TryAddProperty(baseProps, "device_service_version", StudioRuntimeUnity.DeviceServiceVersion);
            TryAddProperty(baseProps, "device_service_sha", StudioRuntimeUnity.DeviceServiceSHA);
        }

        /// <summary>
        /// Adds values read at call time, so the timestamp and team or scene state describe the
        /// moment the event is built rather than when it is sent.
        /// </summary>
        public static void AppendBaseContextProperties(Dictionary<string, object> baseProps)
        {
            // Stored as a string of Unix epoch milliseconds, not as a number.
            TryAddProperty(baseProps, "created_at", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            // The null-conditional yields null when no connectivity manager exists, and a null
            // value is still added under "online".
            TryAddProperty(baseProps, "online", StudioRuntimeUnity.internetConnectivityManager?.hasInternetConnectivity);
            TryAddProperty(baseProps, "team_id", StudioRuntimeUnity.selectedTeamId);
            // If there is no active user the whole chain is null, so "team_role" is present with a
            // null value instead of throwing.
            TryAddProperty(baseProps, "team_role", StudioRuntimeUnity.activeUser?.role.ToMixpanelFormat());
            // Either a missing commercial manager or missing entitlements ends the chain in null;
            // otherwise the plan enum is lowercased.
            TryAddProperty(baseProps, "team_plan", StudioRuntimeUnity.s_CommercialManager?.GetSelectedTeamEntitlementsOrDefault()?.PlanType.ToMixpanelFormat());
            TryAddProperty(baseProps, "active_scene_id", StudioRuntimeUnity.activeSceneId);
            TryAddProperty(baseProps, "ui_context", StudioUIManager.uiContextManager?.uiContext?.Value.ToMixpanelFormat());
        }

        /// <summary>
        /// Adds nothing at all when no USB or Wi-Fi device is present, so these keys are missing
        /// instead of holding zero counts.
        /// </summary>
        public static void AppendConnectedDevicesProperties(Dictionary<string, object> baseProps)
        {
            if (StudioRuntimeUnity.UsbAndWifiDevices.Count <= 0)
            {
                return;
            }

            TryAddProperty(baseProps, "connected_device_count_usb", StudioRuntimeUnity.USBManager.ConnectedDevices.Count);
            TryAddProperty(baseProps, "connected_device_count_wifi", StudioRuntimeUnity.WifiManager.ConnectedDevices.Count);

            // Maps hub CPU ID to a small dictionary of device details; the set holds display
            // names, so two devices of the same kind appear once in "connected_device_types".
            Dictionary<string, Dictionary<string, string>> connectedDevices = new Dictionary<string, Dictionary<string, string>>();
            HashSet<string> inputDevices = new HashSet<string>();
            foreach (var device in StudioRuntimeUnity.UsbAndWifiDevices)
            {
                device.AddConnectedDevice(ref connectedDevices, ref inputDevices);
                // Gloves reached through a suit are recorded as well; AddConnectedDevice skips hub
                // IDs already present, so a glove that is also listed on its own is kept only
                // once.
                if (device is DeviceLibrary.Interfaces.ISmartsuitProDevice smartsuitPro)
                {
                    if (smartsuitPro.ConnectedGloveLeft != null)
                    {
                        smartsuitPro.ConnectedGloveLeft.AddConnectedDevice(ref connectedDevices, ref inputDevices);
                    }

                    if (smartsuitPro.ConnectedGloveRight != null)
                    {
                        smartsuitPro.ConnectedGloveRight.AddConnectedDevice(ref connectedDevices, ref inputDevices);
                    }
                }
            }
            TryAddProperty(baseProps, "connected_device_ids", connectedDevices);
            TryAddProperty(baseProps, "connected_device_types", inputDevices);
        }

        /// <summary>
        /// Adds one device to the shared collections the caller passes in; devices are keyed by hub
        /// CPU ID, so the first device seen for an ID wins.
        /// </summary>
        private static void AddConnectedDevice(this DeviceLibrary.Interfaces.IDevice device, ref Dictionary<string, Dictionary<string, string>> connectedDevices, ref HashSet<string> inputDevices)
        {
            if (device == null) { return; }

            var hubId = device.HubCpuID;
            // A null device, a blank hub ID or a hub ID already recorded returns before anything
            // is added, and such a device does not reach the type set either.
            if (string.IsNullOrWhiteSpace(hubId) || connectedDevices.ContainsKey(hubId)) { return; }
            connectedDevices.Add(hubId, new Dictionary<string, string>()
            {
                { "device", DeviceLibraryHelper.GetInputDevice(device, true).ToMixpanelFormat() },
                { "device_type", DeviceLibraryHelper.GetInputDeviceType(device).ToMixpanelFormat() },
                { "device_id", device.DeviceID },
                { "device_serial_number", device.HubSerialNumber },
                { "device_class_type", device.GetType().ToString() }
            });
            inputDevices.Add(DeviceLibraryHelper.GetInputDeviceDisplayName(device));
        }

        /// <summary>
        /// Turns an enum into its lowercase name using the invariant culture, e.g. SYNC_EYES
        /// becomes "sync_eyes"; a null reference returns null and does not throw.
        /// </summary>
        public static string ToMixpanelFormat(this Enum enumValue)
        {
            if (enumValue == null) { return null; }

            return enumValue.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The caller's member name, file path and line are filled from the call site, so the
        /// duplicate-key error points at the code that tried to add the second value.
        /// </summary>
        public static void TryAddProperty(Dictionary<string, object> props, string name, object value, [CallerMemberName] string memberName = null, [CallerFilePath] string sourceFilePath = null, [CallerLineNumber] int sourceLineNumber = 0)
        {
            // TryAdd leaves the existing value in place on a duplicate key, so the first value
            // written wins and the later one is dropped after the log.
            if (!props.TryAdd(name, value))
            {
                s_logger.WithSourceInfo(memberName, sourceFilePath, sourceLineNumber).Error($"[TryAddMixpanelProperty] Property with key '{name}' already exists - ensure all event property keys are unique!");
            }
        }

        /// <summary>
        /// Records type, message and part of the stack trace; null does nothing, and an
        /// AggregateException is split into its flattened inner exceptions instead of having its
        /// own trace recorded.
        /// </summary>
        public static void AppendExceptionProperties(this Dictionary<string, object> props, Exception exception)
        {
            if (exception == null) { return; }

            if (exception is AggregateException aggregateException)
            {
                TryAddProperty(props, "exception_type", exception.GetType().Name);
                TryAddProperty(props, "exception_message", exception.Message);

                // Flatten unwraps nested AggregateExceptions, so every leaf exception gets its own
                // numbered prefix.
                var flattenedInnerExceptions = aggregateException.Flatten().InnerExceptions;
                for (int i = 0; i < flattenedInnerExceptions.Count; i++)
                {
                    Exception inner = flattenedInnerExceptions[i];
                    // Each inner exception gets a prefix from its 1-based position, e.g. index 0
                    // gives "aggregate_exception_01_type", and at most two trace lines from each
                    // end are kept to limit the number of keys.
                    AppStackTrace(props, inner, prefix: string.Format("aggregate_exception_{0:D2}", i + 1), 2);
                }

                return;
            }

            AppStackTrace(props, exception);
        }

        /// <summary>
        /// Writes "{prefix}_type", "{prefix}_message" and numbered trace lines; an exception that
        /// was never thrown has a null StackTrace and adds only type and message.
        /// </summary>
        private static void AppStackTrace(Dictionary<string, object> props, Exception exception, string prefix = "exception", int maxLinesTorTrack = STACKTRACE_LINES_TO_TRACK)
        {
            TryAddProperty(props, $"{prefix}_type", exception.GetType().Name);
            TryAddProperty(props, $"{prefix}_message", exception.Message);

            if (exception.StackTrace != null)
            {
                // Splits on any newline style and drops empty entries, so the numbering counts
                // only lines that hold text.
                string[] stackTraceLines = exception.StackTrace.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);


                // Takes up to maxLinesTorTrack lines from the top, numbered from 1 with two
                // digits, e.g. "exception_stacktrace_01".
                int lineIndexLimit = Math.Min(maxLinesTorTrack, stackTraceLines.Length);
                for (int lineIndex = 0; lineIndex < lineIndexLimit; lineIndex++)
                {
                    TryAddProperty(props, $"{prefix}_stacktrace_{lineIndex + 1:D2}", stackTraceLines[lineIndex]);
                }

                // See about adding lines from the bottom of the stacktrace
                if (stackTraceLines.Length > lineIndexLimit)
                {
                    int endLineIndexLimit = Math.Min(maxLinesTorTrack, stackTraceLines.Length - lineIndexLimit);
                    for (int i = 0; i < endLineIndexLimit; i++)
                    {
                        // Counts down from the last line, and its 1-based number is both the key
                        // suffix and (minus one) the array index, so each key matches the line's
                        // real position in the trace.
                        int reverseIndex = stackTraceLines.Length - i;
                        TryAddProperty(props, $"{prefix}_stacktrace_{reverseIndex:D2}", stackTraceLines[reverseIndex - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Counts devices from the world's unique live input components and entity kinds from its
        /// exposed entities, both filtered by the same options; a kind that is not present reads as
        /// 0.
        /// </summary>
        public static MixpanelWorldData GetMixpanelWorldData(this IWorldOfEntities world, ExposedEntityOptions options = null)
        {
            List<BaseLiveInputComponent> liveInputComponents = world.GetUniqueLiveInputComponents(options).ToList();
            Dictionary<string, int> entityTypeCount = world.GetCurrentExposedEntities(options).GetEntityTypeCount();

            return new MixpanelWorldData()
            {
                DeviceCount = liveInputComponents.GetInputDeviceCount(),
                DeviceTypeCount = liveInputComponents.GetInputDeviceTypeCount(),
                ActorsCount = entityTypeCount.TryGetValue(KEY_ACTORS, out int actorCount) ? actorCount : 0,
                CharactersCount = entityTypeCount.TryGetValue(KEY_RETARGED_CHARACTERS, out var characterCount) ? characterCount : 0,
                CoilActorsCount = entityTypeCount.TryGetValue(KEY_COIL_ACTORS, out var coilCount) ? coilCount : 0,
            };
        }

        /// <summary>
        /// Uses only clips that have exposed entities; components are unique within each clip but
        /// counted across all the chosen clips, so a device used in two clips counts twice.
        /// </summary>
        public static MixpanelWorldData GetMixpanelWorldData(this IClipPlayer clipPlayer, ExposedEntityOptions options = null)
        {
            List<AnimationClip> exposedEntityClips = clipPlayer.GetClips().Where(clip => clip.HasClipExposedEntities(options)).ToList();

            Dictionary<string, int> devicesAddCount = new Dictionary<string, int>();
            Dictionary<string, int> typeAddCount = new Dictionary<string, int>();
            foreach (BaseLiveInputComponent comp in exposedEntityClips.SelectMany(clip => clip.GetUniqueLiveInputComponents()))
            {
                devicesAddCount.AddOne(comp.GetInputDeviceDisplayName());
                typeAddCount.AddOne(comp.GetInputDeviceTypeDisplayName());
            }

            // Passes the clip player along so that the coil check in GetEntityTypeCount uses the
            // clip player's view of each actor rather than the live component.
            Dictionary<string, int> entityTypeCount = exposedEntityClips.GetClipEntities().GetEntityTypeCount(clipPlayer);
            return new MixpanelWorldData()
            {
                DeviceCount = devicesAddCount,
                DeviceTypeCount = typeAddCount,
                ActorsCount = entityTypeCount.TryGetValue(KEY_ACTORS, out int actorCount) ? actorCount : 0,
                CharactersCount = entityTypeCount.TryGetValue(KEY_RETARGED_CHARACTERS, out var characterCount) ? characterCount : 0,
                CoilActorsCount = entityTypeCount.TryGetValue(KEY_COIL_ACTORS, out var coilCount) ? coilCount : 0,
            };
        }

        /// <summary>
        /// Throws InvalidOperationException when no CoilPro is attached; otherwise returns
        /// left-hand then right-hand statistics, and an empty list when neither hand layer exists.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetCoilProStatistics(this ActorClip actorClip)
        {
            if (!actorClip.IsCoilProAttached(out _)) { throw new InvalidOperationException("actorClip doesn't have a CoilPro"); }

            List<KeyValuePair<string, object>> result = new List<KeyValuePair<string, object>>();
            if (actorClip.HasLeftHandLayer())
            {
                result.AddRange(GetSmartgloveStats(actorClip.GetLeftHandLayer(), "left_hand"));
            }
            if (actorClip.HasRightHandLayer())
            {
                result.AddRange(GetSmartgloveStats(actorClip.GetRightHandLayer(), "right_hand"));
            }
            return result;
        }

        /// <summary>
        /// Finds the "Smartglove" animation target on the layer, reaches its entity's glove hub and
        /// that hub's HandMasterData MCU component, then reads four curves; with prefix "left_hand"
        /// the keys look like "left_hand_emf_residual_min" and "left_hand_signal_lost".
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetSmartgloveStats(BaseLayer layer, string prefix)
        {
            List<KeyValuePair<string, object>> kvps = new List<KeyValuePair<string, object>>();

            AnimatableComponent animatableComponent = layer.GetAnimatableTarget("Smartglove").target.component;

            // The glove component is used through its SensorHubComponent type to look up the MCU
            // component by sensor type byte.
            SensorHubComponent smartgloveComponent = (SensorHubComponent)animatableComponent.entity.GetComponent<SmartglovesComponent>();
            MCUSensorComponent mcuSensorComponent = smartgloveComponent.GetMCUComponentForSensorType((byte)SensorType.HandMasterData);

            kvps.AddRange(GetEmfResidualStats(animatableComponent, mcuSensorComponent, layer, prefix));
            kvps.AddRange(GetPositionStats(animatableComponent, mcuSensorComponent, layer, prefix));

            kvps.Add(GetEmfSaturation(animatableComponent, mcuSensorComponent, layer, prefix));
            kvps.Add(GetIsEmfSignalLost(animatableComponent, mcuSensorComponent, layer, prefix));

            return kvps;
        }

        private static ICollection<KeyValuePair<string, object>> GetEmfResidualStats(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            // Curve keys are "Smartglove|" followed by the attribute path of the named property,
            // and the curve found is cast to FloatCurve for min, max and average.
            string emfResidualPath = animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent, "RelativeEmfResidual").ToString();
            return GetMinMaxAvgForFloatCurve((FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{emfResidualPath}"), $"{prefix}_emf_residual");
        }

        private static ICollection<KeyValuePair<string, object>> GetPositionStats(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            string positionPath = animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent, "position").ToString();
            // Measured against Vector3.Zero, so this is the squared length of each position key
            // with no square root, e.g. (3, 4, 0) gives 25.
            return GetMinMaxAvgDistance((Vector3Curve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{positionPath}"), Vector3.Zero, $"{prefix}_distance_sq");
        }

        private static KeyValuePair<string, object> GetEmfSaturation(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            string emfSaturation = animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent, "IsEMFSaturated").ToString();
            FloatCurve emfSaturationPath = (FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{emfSaturation}");
            // Reads key 0 before the loop, so the curve needs at least one key; the loop stops at
            // the first key that reads true.
            bool isSaturated = emfSaturationPath.GetKeyBoolValue(0);
            for (int i = 1; i < emfSaturationPath.keyCount; i++)
            {
                isSaturated |= emfSaturationPath.GetKeyBoolValue(i);
                if (isSaturated) { break; }
            }

            return new KeyValuePair<string, object>($"{prefix}_emf_saturated", isSaturated);
        }

        /// <summary>
        /// Yields selector(curve, i) lazily for each key index, so a caller such as Any can stop
        /// early without reading every key.
        /// </summary>
        private static IEnumerable<T> Select<T>(this FloatCurve floatCurve, Func<FloatCurve, int, T> selector)
        {
            for (int i = 0; i < floatCurve.keyCount; i++)
            {
                yield return selector(floatCurve, i);
            }
        }

        private static KeyValuePair<string, object> GetIsEmfSignalLost(AnimatableComponent animatableComponent, MCUSensorComponent mcuSensorComponent, BaseLayer layer, string prefix)
        {
            string emfSignalPath = animatableComponent.GetPathForAnimationAttributeInComponentByPropertyName(mcuSensorComponent, "isOffline").ToString();
            FloatCurve emfSaturationPath = (FloatCurve)layer.action.baseFCurves.GetBaseCurve($"Smartglove|{emfSignalPath}");

            // True if any key reads true; Any stops at the first true key, and a curve with no
            // keys gives false.
            bool isOffline = emfSaturationPath.Select((x, index) => x.GetKeyBoolValue(index)).Any(x => x);

            return new KeyValuePair<string, object>($"{prefix}_signal_lost", isOffline);
        }

        /// <summary>
        /// Makes one pass over the keys for min, max and a running sum that is then divided by the
        /// key count, e.g. keys 1, 3, 2 give min 1, max 3, avg 2; key 0 seeds all three values, so
        /// the curve needs at least one key.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetMinMaxAvgForFloatCurve(FloatCurve curve, string prefix)
        {
            float min = curve.GetKeyValue(0);
            float max = min;
            float avg = min;

            for (int i = 1; i < curve.keyCount; i++)
            {
                float value = curve.GetKeyValue(i);
                if (value > max) { max = value; }
                if (value < min) { min = value; }
                avg += value;
            }
            avg /= curve.keyCount;

            return new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>($"{prefix}_min", min),
                new KeyValuePair<string, object>($"{prefix}_max", max),
                new KeyValuePair<string, object>($"{prefix}_avg", avg)
            };
        }

        /// <summary>
        /// Works the same way as GetMinMaxAvgForFloatCurve but on squared distances from origin,
        /// e.g. keys at distances 1 and 3 give min 1, max 9, avg 5.
        /// </summary>
        private static ICollection<KeyValuePair<string, object>> GetMinMaxAvgDistance(Vector3Curve curve, Vector3 origin, string prefix)
        {
            float min = (origin - curve.GetKeyValue(0)).LengthSquared();
            float max = min;
            float avg = min;

            for (int i = 1; i < curve.keyCount; i++)
            {
                float value = (origin - curve.GetKeyValue(i)).LengthSquared();
                if (value > max) { max = value; }
                if (value < min) { min = value; }
                avg += value;
            }
            avg /= curve.keyCount;

            return new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>($"{prefix}_min", min),
                new KeyValuePair<string, object>($"{prefix}_max", max),
                new KeyValuePair<string, object>($"{prefix}_avg", avg)
            };
        }

        /// <summary>
        /// Counts actors, coil actors and characters; "characters" counts both Character entities
        /// and actors retargeted to a character, so two actors with one retargeted plus one
        /// character entity give actors 2, characters 2, and other entity types are ignored.
        /// </summary>
        private static Dictionary<string, int> GetEntityTypeCount(this IEnumerable<Entity> entities, IClipPlayer clipPlayer = null)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (var entity in entities)
            {
                var entityType = entity.GetEntityType();
                switch (entityType)
                {
                    case EntityType.Actor:
                        result.AddOne(KEY_ACTORS);

                        var newton = entity.GetComponent<NewtonComponent>();
                        // With a clip player, coil attachment is asked of the clip player for this
                        // actor's NewtonComponent; without one, the component is asked directly.
                        if (clipPlayer != null)
                        {
                            if (clipPlayer.IsCoilProAttached(out _, newton)) { result.AddOne(KEY_COIL_ACTORS); }
                        }
                        else if (newton.IsCoilProAttached(out _))
                        {
                            result.AddOne(KEY_COIL_ACTORS);
                        }

                        if (entity.IsRetargetedToCharacter(out _))
                        {
                            result.AddOne(KEY_RETARGED_CHARACTERS);
                        }
                        break;
                    case EntityType.Character:
                        result.AddOne(KEY_RETARGED_CHARACTERS);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts devices in each clip separately and sums the results, so a device used in several
        /// clips is counted once per clip.
        /// </summary>
        public static Dictionary<string, int> GetInputDeviceCount(this IClipPlayer clipPlayer)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (AnimationClip clip in clipPlayer.GetClips())
            {
                result.MergeIntDictionaries(clip.GetUniqueLiveInputComponents().GetInputDeviceCount());
            }

            return result;
        }

        /// <summary>
        /// Maps each component's device display name to the number of components that report it.
        /// </summary>
        private static Dictionary<string, int> GetInputDeviceCount(this List<BaseLiveInputComponent> inputComponents)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (BaseLiveInputComponent comp in inputComponents)
            {
                result.AddOne(comp.GetInputDeviceDisplayName());
            }

            return result;
        }

        public static Dictionary<string, int> GetInputDeviceTypeCount(this IClipPlayer clipPlayer)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (AnimationClip clip in clipPlayer.GetClips())
            {
                result.MergeIntDictionaries(clip.GetUniqueLiveInputComponents().GetInputDeviceTypeCount());
            }

            return result;
        }

        /// <summary>
        /// Works like the device count, but groups by device type display name instead of by device
        /// name.
        /// </summary>
        private static Dictionary<string, int> GetInputDeviceTypeCount(this List<BaseLiveInputComponent> inputComponents)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            foreach (BaseLiveInputComponent comp in inputComponents)
            {
                result.AddOne(comp.GetInputDeviceTypeDisplayName());
            }

            return result;
        }

        private static void AddOne(this Dictionary<string, int> countDict, string key)
        {
            countDict.AddCount(key, 1);
        }

        /// <summary>
        /// Adds value to an existing key or creates the key with value, so counting never needs the
        /// key to exist beforehand.
        /// </summary>
        private static void AddCount(this Dictionary<string, int> countDict, string key, int value)
        {
            if (countDict.ContainsKey(key))
            {
                countDict[key] += value;
                return;
            }
            countDict.Add(key, value);
        }

        /// <summary>
        /// Sums mergeDict into baseDict key by key, e.g. {a:1} merged with {a:2, b:1} gives {a:3,
        /// b:1}; a null base throws ArgumentNullException and a null merge dictionary changes
        /// nothing.
        /// </summary>
        public static void MergeIntDictionaries(this Dictionary<string, int> baseDict, Dictionary<string, int> mergeDict)
        {
            if (baseDict == null) { throw new ArgumentNullException(nameof(baseDict)); }
            if (mergeDict == null) { return; }

            foreach (var kvpMergeDict in mergeDict)
            {
                if (baseDict.TryGetValue(kvpMergeDict.Key, out var v))
                {
                    baseDict[kvpMergeDict.Key] = kvpMergeDict.Value + v;
                    continue;
                }

                baseDict.Add(kvpMergeDict.Key, kvpMergeDict.Value);
            }
        }

        /// <summary>
        /// Writes one "key: value" line per entry in enumeration order, each ending in a newline;
        /// an empty dictionary gives an empty string.
        /// </summary>
        public static string IntDictionaryToString(this Dictionary<string, int> dict)
        {
            string result = "";
            foreach (var kvp in dict)
            {
                result += $"{kvp.Key}: {kvp.Value}\n";
            }

            return result;
        }

        /// <summary>
        /// E.g. SYNC_EYES gives "filter_face_sync_eyes_enabled"; GetActorClipFaceFilters uses this
        /// for both the default entry and the real value, so the two always share a key.
        /// </summary>
        public static string GetMixpanelPropertyName(this ActorFaceFilters filter)
        {
            return $"filter_face_{filter.ToMixpanelFormat()}_enabled";
        }

        /// <summary>
        /// Maps each face filter to its configuration flag; any other enum value throws
        /// NotImplementedException, and GetActorClipFaceFilters goes through every value, so a new
        /// filter needs a case here.
        /// </summary>
        public static bool GetFaceFilterValue(this ActorFaceFilters filter, FaceCorrectionConfiguration config)
        {
            switch (filter)
            {
                case ActorFaceFilters.SYNC_EYES:
                    return config.IsApplyEyesSync;
                case ActorFaceFilters.EXPRESSION_MODIFIERS:
                    return config.ApplyMultipliers;
                case ActorFaceFilters.BLINK_RANGE:
                    return config.ApplyEyeBlinkRange;
                case ActorFaceFilters.AUTO_CORRECTIONS:
                    return config.ApplyAutoCorrections;
                default:
                    throw new NotImplementedException(filter.ToString());
            }
        }

        public static Dictionary<string, bool> GetActorClipFilters(this ActorClip actorClip)
        {
            // The elevation tracking flag comes from the snap-space out value; the return value of
            // the call is not checked.
            actorClip.TryGetIsSnapSpaceActive(out bool isLocomotionElevationTracking);

            return new Dictionary<string, bool>()
            {
                { "locomotion", actorClip.IsLocomotionActive() },
                { "locomotion_elevation_tracking", isLocomotionElevationTracking },
                { "toebend", actorClip.IsToeBendActive() },
                { "treadmill", actorClip.IsTreadmillActive() },
            };
        }

        /// <summary>
        /// Every face filter starts as false, so all "filter_face_*_enabled" keys are present even
        /// for a clip with no face layer, and they are overwritten only when a face layer exists.
        /// </summary>
        public static Dictionary<string, object> GetActorClipFaceFilters(this IActorClip actorClip)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // setup default to false
            foreach (ActorFaceFilters filter in Enum.GetValues(typeof(ActorFaceFilters)))
            {
                result.Add(filter.GetMixpanelPropertyName(), false);
            }

            if (actorClip.HasFaceLayer())
            {
                // Settings come from the first FaceCaptureConstraint on the face layer's action.
                FaceCorrectionConfiguration faceCorrectionConfig = actorClip.GetFaceLayer().action.GetFirstConstraintByType<FaceCaptureConstraint>().Configuration;

                // set filter value
                foreach (ActorFaceFilters filter in Enum.GetValues(typeof(ActorFaceFilters)))
                {
                    result[filter.GetMixpanelPropertyName()] = filter.GetFaceFilterValue(faceCorrectionConfig);
                }

                FaceCorrectionConfiguration defaultFaceCorrectionConfig = FaceCorrectionConfiguration.DEFAULT;

                // get configuration if not default
                if (faceCorrectionConfig.ApplyMultipliers)
                {
                    var changedMult = new Dictionary<string, string>();
                    if (faceCorrectionConfig.EyesMult != defaultFaceCorrectionConfig.EyesMult) { changedMult.Add("eyes", faceCorrectionConfig.EyesMult.ToString("F2")); }
                    if (faceCorrectionConfig.BrowsMult != defaultFaceCorrectionConfig.BrowsMult) { changedMult.Add("brows", faceCorrectionConfig.BrowsMult.ToString("F2")); }
                    if (faceCorrectionConfig.JawMult != defaultFaceCorrectionConfig.JawMult) { changedMult.Add("jaw", faceCorrectionConfig.JawMult.ToString("F2")); }
                    if (faceCorrectionConfig.MouthMult != defaultFaceCorrectionConfig.MouthMult) { changedMult.Add("mouth", faceCorrectionConfig.MouthMult.ToString("F2")); }

                    result.Add("filter_face_expression_modifiers_changed", changedMult);
                }

                // Works the same way for the blink maximums and is added only when the blink range
                // filter is on.
                if (faceCorrectionConfig.ApplyEyeBlinkRange)
                {
                    var changedMult = new Dictionary<string, string>();
                    if (faceCorrectionConfig.LeftBlinkingMax != defaultFaceCorrectionConfig.LeftBlinkingMax) { changedMult.Add("blink_left", faceCorrectionConfig.LeftBlinkingMax.ToString("F2")); }
                    if (faceCorrectionConfig.RightBlinkingMax != defaultFaceCorrectionConfig.RightBlinkingMax) { changedMult.Add("blink_right", faceCorrectionConfig.RightBlinkingMax.ToString("F2")); }

                    result.Add("filter_face_blink_range_modifiers_changed", changedMult);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies asset metadata to "asset_"-prefixed keys as given; the price tier is lowercased
        /// through ToMixpanelFormat and each list field is turned into one string by
        /// StringBuildListElements.
        /// </summary>
        public static Dictionary<string, object> GetMixpanelProperties(this MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
            return new Dictionary<string, object>
            {
                {"asset_id", assetMetaData.asset_id},
                {"asset_name", assetMetaData.title},
                {"asset_publisher", assetMetaData.publisher},
                {"asset_actor_gender", assetMetaData.actor_gender},
                {"asset_price_tier", assetMetaData.price_tier.ToMixpanelFormat()},
                {"asset_price_usd", assetMetaData.price_usd},
                {"asset_price_eur", assetMetaData.price_eur},
                {"asset_is_looping", assetMetaData.is_looping},
                {"asset_fps", assetMetaData.fps},
                {"asset_start_frame", assetMetaData.start_frame},
                {"asset_end_frame", assetMetaData.end_frame},
                {"asset_loop_frame_start", assetMetaData.loop_frame_start},
                {"asset_loop_frame_end", assetMetaData.loop_frame_end},
                {"asset_created_at", assetMetaData.created_at},
                {"asset_updated_at", assetMetaData.updated_at},
                {"asset_categories", assetMetaData.categories.StringBuildListElements()},
                {"asset_sub_Categories", assetMetaData.sub_categories.StringBuildListElements()},
                {"asset_basic_Motions", assetMetaData.basic_motions.StringBuildListElements()},
                {"asset_custom_Tags", assetMetaData.custom_tags.StringBuildListElements()},
            };
        }
    }
}
