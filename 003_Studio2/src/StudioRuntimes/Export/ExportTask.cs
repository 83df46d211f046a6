/*
 * Runs one export as a task. Before anything is written, the options are checked against the
 * plan's entitlements, and the first locked choice throws an EntitlementAccessViolationException
 * naming it. Otherwise the exporter for the chosen format writes the world, with progress and
 * cancellation passed through, and the path it returns is kept in WrittenPath. The three lock
 * checks are static and take the options and entitlements as arguments, so they also work without
 * a task.
 */
using System;
using System.Threading;
using Entities.Exporters;
using Entities.Persistence;
using EntitiesExporters.Exporters;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using TaskManagement;

namespace StudioRuntimes.Export
{
    /// <summary>One export (the clips of one option set, to one file) run by the export scheduler's worker.</summary>
    public class ExportTask : ITask
    {
        private readonly World _world;
        private readonly IExportOptions _options;
        private readonly IPlanEntitlements _entitlements;

        public ExportTask(World world, IExportOptions options, IPlanEntitlements entitlements)
        {
            _world = world;
            _options = options;
            _entitlements = entitlements;
        }

        public string WrittenPath { get; private set; }

        public void ExecuteTask(IProgress<float> progressor, CancellationToken cancellationToken)
        {
            // The checks run in order (format, skeleton preset, root-node naming), so only the
            // first locked option is reported and nothing is exported.
            if (IsFormatLocked(_options, _entitlements))
                throw new EntitlementAccessViolationException($"the {_options.Format} export format");
            if (IsSkeletonPresetLocked(_options, _entitlements))
                throw new EntitlementAccessViolationException($"the {_options.SkeletonPreset} skeleton preset");
            if (IsRootNodeNamingLocked(_options, _entitlements))
                throw new EntitlementAccessViolationException("advanced export options");

            // WrittenPath is set only when Export returns; if it throws, the property keeps its
            // value, which is null for a new task.
            WrittenPath = EntitiesExporter.ForFormat(_options.Format).Export(_world, _options, progressor, cancellationToken);
        }

        public override string ToString() => $"Export {_options.FileName}.{_options.Format}";

        /// <summary>
        /// An option is locked only when the plan lacks the entitlement and the option is marked
        /// advanced. An advanced format with AccessExportAdvancedFileFormats false is locked; with
        /// it true, the option info is not even read.
        /// </summary>
        public static bool IsFormatLocked(IExportOptions options, IPlanEntitlements entitlements) =>
            !entitlements.AccessExportAdvancedFileFormats && ExportOptionAttributeHelper.GetExportOptionInfo(options.Format).IsAdvanced;

        public static bool IsSkeletonPresetLocked(IExportOptions options, IPlanEntitlements entitlements) =>
            !entitlements.AccessExportSkeletonPresetOverrides
            && ExportOptionAttributeHelper.GetExportOptionInfo(options.SkeletonPreset).IsAdvanced;

        public static bool IsRootNodeNamingLocked(IExportOptions options, IPlanEntitlements entitlements) =>
            !entitlements.AccessExportAdvancedOptions
            && ExportOptionAttributeHelper.GetExportOptionInfo(options.RootNodeNaming).IsAdvanced;
    }
}
