/*
 * Plan and trial queries: the selected team's entitlements with a fallback, a team's plan type and
 * asset count, and whether a trial was used; events report entitlement and asset changes.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    public interface ICommercialManager
    {
        event EventHandler<IPlanEntitlements> onSelectedTeamEntitlementsChanged;
        event EventHandler onAssetChanged;

        bool IsPublicTestEnvironment { get; }

        IPlanEntitlements GetSelectedTeamEntitlementsOrDefault();
        Task<RmpPlanType> GetTeamStudioPlanType(TeamId teamId);
        Task<RmpTeamAssetCount> GetTeamAssetCount(TeamId teamId);
        Task<bool> HasUsedTrial(TrialTypes trialType, bool userTrials);
    }
}
