/*
 * Drives the dashboard API against the test backend. Scene edits go through the backend and the
 * cached dashboard data follows them. The collaborators filter rule is applied to a hand-built
 * member list. The modify-or-delete check is tested for each role. Each test signs in as the
 * fixture's local user, and the role test switches to a second team set up directly on the
 * backend.
 */
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.FilteredEventLists;
using Xunit;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class DashboardRulesTests
    {
        [Fact]
        public async Task ScenesAreCreatedRenamedCopiedAndDeletedThroughTheBackendAndTheListFollows()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            var dashboard = StudioRuntimeUnity.dashboardAPI;
            // Both events are expected to carry the same object that CreateScene returned, not a
            // copy.
            RmpScene updated = null, deleted = null;
            dashboard.onSceneUpdated += (_, scene) => updated = scene;
            dashboard.onSceneDeleted += (_, scene) => deleted = scene;

            var project = await dashboard.CreateProject("Shoot");
            var scene = await dashboard.CreateScene(project.project_id, "Take 1");
            await dashboard.RenameScene(scene, "Take 1 final");
            var copy = await dashboard.CopyScene(scene, project.project_id, "Take 1 copy");
            await dashboard.DeleteScene(scene);

            Assert.Same(scene, updated);
            Assert.Same(scene, deleted);
            Assert.Equal("Shoot", dashboard.GetProjectNameFromId(copy.project_id));
            // After the delete, only the copy remains in the cached scene list.
            Assert.Equal(new[] { "Take 1 copy" }, dashboard.dashboardData.scenes.Select(s => s.name));
            Assert.Equal(2, (await StudioRuntimeUnity.s_CommercialManager.GetTeamAssetCount(StudioRuntimeUnity.selectedTeamId)).asset_count);

            // Reloading the same team fetches from the backend again. The single scene must still
            // be the copy, and GetSceneFromId must return the instance held in dashboardData.
            await StudioRuntimeUnity.RequestTeamChange(StudioRuntimeUnity.selectedTeamId);
            Assert.Equal(copy.scene_id, dashboard.dashboardData.scenes.Single().scene_id);
            Assert.Same(dashboard.dashboardData.scenes.Single(), dashboard.GetSceneFromId(project.project_id, copy.scene_id));
        }

        // B5/C5: the shared collaborators rule, as a list view takes it by its rule type, knows the user the sign-in signed
        // in: listed first and so kept within its five, ahead of members whose names sort before.
        [Fact]
        public async Task TheCollaboratorsListShowsTheSignedInUserFirst()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            // Six members: five whose given names sort before the signed-in user's, plus the
            // signed-in user with a family name. The rule's limit of five forces one member out.
            var members = new EventList<StudioUser>(new[] { "Aaron", "Abel", "Abigail", "Ace", "Achim" }
                .Select(name => new StudioUser { userId = new UserId("user-" + name), given_name = name })
                .Append(new StudioUser { userId = new UserId(TeamBackendFixture.LOCAL_USER_ID), given_name = "Ada", family_name = "Lovelace" }));

            var collaborators = new FilteredReadOnlyEventList(FilteredEventListRuleManager.filterRules[RuleType.DashboardTeamCollaborators], members);

            // With the signed-in user placed first, the remaining four places go to Aaron, Abel,
            // Abigail and Ace, and Achim is dropped. The user's display name joins given and
            // family name.
            Assert.Equal(new[] { "Ada Lovelace", "Aaron", "Abel", "Abigail", "Ace" }, collaborators.Cast<StudioUser>().Select(user => user.displayName));
        }

        [Fact]
        public async Task OwnersChangeEveryScene_CreatorsOnlyTheirOwn_ViewersNone()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            // In the second team the local user is a creator and another member is owner. That
            // owner's project and scene are created through ExecuteAs, so the local user is not
            // their creator.
            var team = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "creator");
            backend.Teams.AddTeamMember(team.id, "user-grace", "owner", "grace@example.org", "Grace", "Hopper");
            var graceProject = backend.ExecuteAs("user-grace", "mutation($team_id: ID!, $name: String!) { createProject(team_id: $team_id, name: $name) { project_id } }",
                new JObject { ["team_id"] = team.id, ["name"] = "Grace's project" });
            var projectId = (string)graceProject["data"]["createProject"]["project_id"];
            backend.ExecuteAs("user-grace", "mutation($team_id: ID!, $project_id: ID!, $name: String!) { createScene(team_id: $team_id, project_id: $project_id, name: $name) { scene_id } }",
                new JObject { ["team_id"] = team.id, ["project_id"] = projectId, ["name"] = "Grace's scene" });
            // After the switch the dashboard holds only the owner's scene. The local user then
            // adds a scene of their own to the same project.
            await StudioRuntimeUnity.RequestTeamChange(new TeamId(team.id));
            var dashboard = StudioRuntimeUnity.dashboardAPI;
            var user = StudioRuntimeUnity.activeUser;
            var gracesScene = dashboard.dashboardData.scenes.Single();
            var adasScene = await dashboard.CreateScene(new ProjectId(projectId), "Ada's scene");

            Assert.False(dashboard.CanModifyOrDeleteAsset(user, gracesScene));
            Assert.True(dashboard.CanModifyOrDeleteAsset(user, adasScene));
            // The backend also refuses the rename, so for a creator the client-side check and the
            // server agree.
            await Assert.ThrowsAsync<ApiException>(() => dashboard.RenameScene(gracesScene, "Mine now"));

            // Changing the role on the user object alone flips the result. CanModifyOrDeleteAsset
            // therefore takes the role from the user passed in, not from the backend.
            user.role = RmpTeamRole.owner;
            Assert.True(dashboard.CanModifyOrDeleteAsset(user, gracesScene));
            user.role = RmpTeamRole.viewer;
            Assert.False(dashboard.CanModifyOrDeleteAsset(user, adasScene));
        }
    }
}
