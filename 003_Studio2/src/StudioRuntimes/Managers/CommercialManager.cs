using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>
    /// What the selected team has paid for: its plan's entitlements (the free plan's until the backend says
    /// otherwise), plan types of the user's teams, trials, and the team's stored-asset count.
    /// </summary>
    public class CommercialManager : ICommercialManager
    {
        public event EventHandler<IPlanEntitlements> onSelectedTeamEntitlementsChanged;
        public event EventHandler onAssetChanged;

        private readonly RmpApi _api;
        private readonly TeamAPI _teamAPI;
        private IPlanEntitlements _selectedTeamEntitlements;

        public bool IsPublicTestEnvironment { get; }

        public CommercialManager(RmpApi api, TeamAPI teamAPI, IDashboardAPI dashboardAPI, bool isPublicTestEnvironment)
        {
            _api = api;
            _teamAPI = teamAPI;
            IsPublicTestEnvironment = isPublicTestEnvironment;
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
            dashboardAPI.onProjectAdded += (_, _) => onAssetChanged?.Invoke(this, EventArgs.Empty);
            dashboardAPI.onProjectDeleted += (_, _) => onAssetChanged?.Invoke(this, EventArgs.Empty);
            dashboardAPI.onSceneAdded += (_, _) => onAssetChanged?.Invoke(this, EventArgs.Empty);
            dashboardAPI.onSceneDeleted += (_, _) => onAssetChanged?.Invoke(this, EventArgs.Empty);
        }

        public IPlanEntitlements GetSelectedTeamEntitlementsOrDefault()
        {
            return _selectedTeamEntitlements ?? RmpPlanEntitlements.Free;
        }

        public async Task<RmpPlanType> GetTeamStudioPlanType(TeamId teamId)
        {
            return (await _api.GetTeamLicense(teamId))?.plan ?? RmpPlanType.free;
        }

        public Task<RmpTeamAssetCount> GetTeamAssetCount(TeamId teamId)
        {
            return _api.GetTeamAssetCount(teamId);
        }

        /// <summary>Whether the trial was already used, by the user (any team) or by the selected team.</summary>
        public async Task<bool> HasUsedTrial(TrialTypes trialType, bool userTrials)
        {
            var usedTrials = userTrials ? await _api.GetUsedTrials() : await _api.GetUsedTeamTrials(_teamAPI.selectedTeamId);
            return usedTrials.Contains(trialType.ToString());
        }

        /// <summary>Starts the selected team's face-capture trial; when the backend grants it, the team's licence is reloaded.</summary>
        public async Task<RmpTrialSubscriptionResult> StartFaceCaptureTrial()
        {
            var result = await _api.StartS2TrialSubscriptions(_teamAPI.selectedTeamId);
            if (result.result)
            {
                await _teamAPI.LoadTeams();
                SetEntitlements(_teamAPI.selectedTeam);
            }
            return result;
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs e)
        {
            SetEntitlements(e.Team);
        }

        private void SetEntitlements(RmpTeam team)
        {
            _selectedTeamEntitlements = team?.license?.entitlements;
            onSelectedTeamEntitlementsChanged?.Invoke(this, GetSelectedTeamEntitlementsOrDefault());
        }
    }
}
