using System;
using System.Threading;
using System.Threading.Tasks;
using Entities.Exporters;
using GarmeDor.models;
using StudioRuntimes;
using StudioRuntimes.Export;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;

/// <summary>
/// The export's part of the runtime: exports run as tasks of the export scheduler, within the selected team's plan.
/// </summary>
public partial class StudioRuntimeUnity
{
    private static IPlanEntitlements activeEntitlements =>
        s_CommercialManager?.GetSelectedTeamEntitlementsOrDefault() ?? RmpPlanEntitlements.Free;

    /// <summary>
    /// Queues the export of a scene's clips; the returned task ends after the export's own callback has run, whether
    /// it completed, was cancelled or failed (the failure goes to <paramref name="onFailed"/>).
    /// </summary>
    public static Task ScheduleExportTask(IStudioScene scene, IExportOptions options, Progress<float> progress,
        CancellationTokenSource cancellationTokenSource, Action onInitiated, Action onCompleted, Action onCancelled,
        Action<Exception> onFailed)
    {
        var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var task = new ExportTask(scene.world, options, activeEntitlements);
        GetExportScheduler().ScheduleTask(task, progress, cancellationTokenSource, onInitiated,
            () => Finish(finished, onCompleted),
            () => Finish(finished, onCancelled),
            ex => Finish(finished, () => onFailed?.Invoke(ex)));
        return finished.Task;
    }

    /// <summary>Puts back to their defaults the options the selected team's plan does not give.</summary>
    public static void ResetExportOptionsToActiveTeamEntitlementsDefaults(IExportOptions options)
    {
        var entitlements = activeEntitlements;
        var defaults = new ExportOptions();
        if (ExportTask.IsFormatLocked(options, entitlements))
            options.Format = defaults.Format;
        if (ExportTask.IsSkeletonPresetLocked(options, entitlements))
            options.SkeletonPreset = defaults.SkeletonPreset;
        if (ExportTask.IsRootNodeNamingLocked(options, entitlements))
            options.RootNodeNaming = defaults.RootNodeNaming;
    }

    private static void Finish(TaskCompletionSource<bool> finished, Action callback)
    {
        try
        {
            callback?.Invoke();
        }
        finally
        {
            finished.TrySetResult(true);
        }
    }
}
