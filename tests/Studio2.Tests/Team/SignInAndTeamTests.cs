/*
 * Covers sign-in, team switching and connectivity against the test backend. After sign-in, the
 * local user is on a personal team where they can create. Switching to a second team brings that
 * team's role, licence, project list and member names. The connectivity test follows the
 * connectivity manager's state as the backend goes away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class SignInAndTeamTests
    {
        [Fact]
        public async Task SigningInSelectsThePersonalTeamAndSwitchingTeamTakesTheOtherTeamsRoleLicenceAndProjects()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();

            Assert.True(StudioRuntimeUnity.loginAPI.isSignedIn);
            Assert.Equal("Ada Lovelace", StudioRuntimeUnity.activeUser.displayName);
            // The team selected after sign-in is the personal team, and the user may create there.
            var personalTeam = StudioRuntimeUnity.teamAPI.rootData.teams.Single(t => t.team_id == StudioRuntimeUnity.selectedTeamId);
            Assert.Equal("Ada's team", personalTeam.name);
            Assert.True(StudioRuntimeUnity.activeUser.canCreate);
            // A project made in the personal team; the empty project list after the switch shows
            // it belongs only to that team.
            await StudioRuntimeUnity.dashboardAPI.CreateProject("Ada's project");
            var studioB = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(studioB.id, TeamBackendFixture.LOCAL_USER_ID, "viewer");
            backend.Teams.AddTeamMember(studioB.id, "user-grace", "owner", "grace@example.org", "Grace", "Hopper");
            var pro = TeamOperations.FreeEntitlements();
            pro["plan"] = "pro";
            // skip_asset_sync on the licence is expected to appear as DisableSyncing in the
            // entitlements.
            pro["skip_asset_sync"] = true;
            backend.Teams.SetTeamLicense(studioB.id, pro);

            TeamChangedEventArgs teamChange = null;
            IPlanEntitlements entitlements = null;
            StudioRuntimeUnity.teamAPI.onTeamChanged += (_, e) => teamChange = e;
            StudioRuntimeUnity.s_CommercialManager.onSelectedTeamEntitlementsChanged += (_, e) => entitlements = e;
            await StudioRuntimeUnity.RequestTeamChange(new TeamId(studioB.id));

            Assert.Equal("Studio B", teamChange.Team.name);
            Assert.Equal(studioB.id, StudioRuntimeUnity.selectedTeamId.Value);
            Assert.Equal(RmpTeamRole.viewer, StudioRuntimeUnity.activeUser.role);
            Assert.False(StudioRuntimeUnity.activeUser.canCreate);
            Assert.Equal(RmpPlanType.pro, entitlements.PlanType);
            Assert.True(StudioRuntimeUnity.s_CommercialManager.GetSelectedTeamEntitlementsOrDefault().DisableSyncing);
            Assert.Empty(StudioRuntimeUnity.dashboardAPI.dashboardData.projects);
            Assert.Equal("Grace Hopper", StudioRuntimeUnity.teamAPI.GetTeamUsernameById(new UserId("user-grace")));
            // Looking up a user who is not a member of the team throws UserNotFoundException
            // instead of returning a name.
            Assert.Throws<UserNotFoundException>(() => StudioRuntimeUnity.teamAPI.GetTeamUsernameById(new UserId("user-unknown")));
        }

        [Fact]
        public async Task ConnectivityFollowsWhetherTheBackendAnswers()
        {
            using var backend = new TeamBackendFixture();
            var changes = new List<bool>();
            // Subscribing before sign-in records the change to online during sign-in as well as
            // the later change to offline.
            StudioRuntimeUnity.internetConnectivityManager.onInternetConnectivityChanged += (_, online) => changes.Add(online);
            await backend.SignIn();
            Assert.True(StudioRuntimeUnity.internetConnectivityManager.hasInternetConnectivity);

            // Only the server is disposed here. The explicit check then gets no answer and reports
            // the change to offline.
            backend.Server.Dispose();
            Assert.False(await ((InternetConnectivityManager)StudioRuntimeUnity.internetConnectivityManager).CheckConnectivity());

            Assert.Equal(new[] { true, false }, changes);
        }
    }
}
