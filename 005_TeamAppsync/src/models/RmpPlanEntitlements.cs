/*
 * Holds a plan's unlocks and limits under their snake_case wire names, and exposes each one again
 * through a PascalCase read-only property. The PascalCase properties are marked JsonIgnore, so
 * JSON reads and writes each value only once, under its wire name. The Free preset sets only the
 * plan and a limit of one actor preset, so every flag is false and offline_days is 0.
 */
using System;
using Newtonsoft.Json;
using StudioRuntimes.FileAPI.Team;

namespace GarmeDor.models
{
    /// <summary>The entitlements of a team's plan as the backend sends them with the team's license.</summary>
    public class RmpPlanEntitlements : IPlanEntitlements
    {
        public RmpPlanType plan { get; set; }
        public bool access_export_advanced_file_formats { get; set; }
        public bool access_export_advanced_options { get; set; }
        public bool access_export_skeleton_preset_overrides { get; set; }
        public bool access_face_capture { get; set; }
        public int actor_presets_limit { get; set; }
        public int offline_days { get; set; }
        public bool skip_asset_sync { get; set; }

        /// <summary>What a team without a known license may do: the free plan, nothing unlocked.</summary>
        public static RmpPlanEntitlements Free => new RmpPlanEntitlements { plan = RmpPlanType.free, actor_presets_limit = 1 };

        /// <summary>
        /// Each JsonIgnore property just returns its wire field, so setting the field changes what
        /// the property reports.
        /// </summary>
        [JsonIgnore] public RmpPlanType PlanType => plan;
        [JsonIgnore] public bool DisableSyncing => skip_asset_sync;
        /// <summary>
        /// Whole days only: offline_days = 3 gives a 3-day span, and 0 (as in Free) gives
        /// TimeSpan.Zero.
        /// </summary>
        [JsonIgnore] public TimeSpan OfflineDuration => TimeSpan.FromDays(offline_days);
        [JsonIgnore] public bool AccessFaceCapture => access_face_capture;
        [JsonIgnore] public bool AccessExportAdvancedFileFormats => access_export_advanced_file_formats;
        [JsonIgnore] public bool AccessExportAdvancedOptions => access_export_advanced_options;
        [JsonIgnore] public bool AccessExportSkeletonPresetOverrides => access_export_skeleton_preset_overrides;
        [JsonIgnore] public int ActorPresetsLimit => actor_presets_limit;
    }
}
