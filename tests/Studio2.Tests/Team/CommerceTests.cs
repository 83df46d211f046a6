/*
 * Checks how the commercial manager reads a team's plan and trial state from the test backend.
 * Entitlements come from the backend when a team is loaded. A trial start is refused unless the
 * backend has granted trials. A licence changed on the backend shows up only after the team is
 * loaded again. Both tests sign in through TeamBackendFixture and share the serial team backend
 * collection, because StudioRuntimeUnity holds static state.
 */
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.Managers;
using StudioRuntimes.FileAPI.Team;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class CommerceTests
    {
        [Fact]
        public async Task ATeamIsOnTheFreePlanAndItsFaceCaptureTrialIsRefusedUnlessTheBackendGrantsIt()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            var commerce = StudioRuntimeUnity.s_CommercialManager;
            var teamId = StudioRuntimeUnity.selectedTeamId;

            Assert.Equal(RmpPlanType.free, commerce.GetSelectedTeamEntitlementsOrDefault().PlanType);
            Assert.Equal(RmpPlanType.free, await commerce.GetTeamStudioPlanType(teamId));
            Assert.False(commerce.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture);
            var refused = await StudioRuntimeUnity.StartFCTrialSubscriptions();
            Assert.False(refused.result);
            Assert.False(string.IsNullOrEmpty(refused.error_message));
            Assert.False(commerce.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture);
            Assert.False(await commerce.HasUsedTrial(TrialTypes.FaceCapture, false));

            // The handler is attached only after the refused attempt, so changed captures just the
            // entitlements from the granted trial. Once the trial is used, HasUsedTrial is true
            // for either second argument and a further start is refused.
            backend.Teams.GrantTrials(teamId.Value);
            IPlanEntitlements changed = null;
            commerce.onSelectedTeamEntitlementsChanged += (_, e) => changed = e;
            Assert.True((await StudioRuntimeUnity.StartFCTrialSubscriptions()).result);

            Assert.True(changed.AccessFaceCapture);
            Assert.True(commerce.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture);
            Assert.True(await commerce.HasUsedTrial(TrialTypes.FaceCapture, false));
            Assert.True(await commerce.HasUsedTrial(TrialTypes.FaceCapture, true));
            Assert.False((await StudioRuntimeUnity.StartFCTrialSubscriptions()).result);
        }

        [Fact]
        public async Task APaidLicenceSetOnTheBackendUnlocksItsEntitlementsOnTheNextTeamLoad()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            var teamId = StudioRuntimeUnity.selectedTeamId;
            // Starting from the free entitlements means that keys not overridden keep their free
            // values. That is why advanced export options stay false while the export formats flag
            // and the preset limit of 10 take the new values.
            var pro = TeamOperations.FreeEntitlements();
            pro["plan"] = "pro";
            pro["access_export_advanced_file_formats"] = true;
            pro["actor_presets_limit"] = 10;
            backend.Teams.SetTeamLicense(teamId.Value, pro);

            // The backend licence is not seen yet; RequestTeamChange to the same team is what
            // reloads it.
            Assert.False(StudioRuntimeUnity.s_CommercialManager.GetSelectedTeamEntitlementsOrDefault().AccessExportAdvancedFileFormats);
            await StudioRuntimeUnity.RequestTeamChange(teamId);

            var entitlements = StudioRuntimeUnity.s_CommercialManager.GetSelectedTeamEntitlementsOrDefault();
            Assert.Equal(RmpPlanType.pro, entitlements.PlanType);
            Assert.True(entitlements.AccessExportAdvancedFileFormats);
            Assert.False(entitlements.AccessExportAdvancedOptions);
            Assert.Equal(10, entitlements.ActorPresetsLimit);
        }
    }
}
