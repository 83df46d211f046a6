/*
 * What a team's plan allows: feature switches, a sync switch, an offline time span and an
 * actor-preset limit.
 */
using System;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Team
{
    public interface IPlanEntitlements
    {
        RmpPlanType PlanType { get; }
        bool DisableSyncing { get; }
        TimeSpan OfflineDuration { get; }
        bool AccessFaceCapture { get; }
        bool AccessExportAdvancedFileFormats { get; }
        bool AccessExportAdvancedOptions { get; }
        bool AccessExportSkeletonPresetOverrides { get; }
        int ActorPresetsLimit { get; }
    }
}
