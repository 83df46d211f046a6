using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using GarmeDor.models;
using Newtonsoft.Json.Linq;
using Assets.Studio2.Scripts.UI.MultiImageButton;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class DashboardSceneTileTests
    {
        private static DashboardSceneEntry NewTile(DashboardScene scene, RmpScene rmpScene)
        {
            var tileObject = UnityHost.NewInactive("SceneTile", scene.Root.transform);
            tileObject.AddComponent<MultiImageButton>();
            tileObject.AddComponent<RightClickContextMenu>();
            var tile = tileObject.AddComponent<DashboardSceneEntry>();
            tileObject.SetActive(true);
            tile.InitializeData(rmpScene);
            return tile;
        }

        internal static string[] BackendSceneNames(TeamBackendFixture backend)
        {
            var answer = backend.ExecuteAs(TeamBackendFixture.LOCAL_USER_ID, "query($team_id: ID!) { listTeamScenes(team_id: $team_id) { name } }",
                new JObject { ["team_id"] = StudioRuntimeUnity.selectedTeamId.Value });
            return answer["data"]["listTeamScenes"].Select(s => (string)s["name"]).OrderBy(n => n).ToArray();
        }

        private static void Click(DashboardSceneEntry tile, string menuItem)
        {
            var menu = tile.GetComponent<RightClickContextMenu>();
            menu.OpenContextMenu();
            menu.ClickMenuItem(menu.MenuItems.Single(i => i.Name == menuItem));
        }

        // B5: the tile of an own scene tells who updated it, and its menu renames, copies and deletes the scene on the backend,
        // the deletion once the user confirms it.
        [Fact]
        public async Task RenamingCopyingAndDeletingASceneFromItsTileChangesTheBackendsScenes()
        {
            using var backend = new TeamBackendFixture();
            using var scene = new DashboardScene();
            await backend.SignIn();
            var project = await StudioRuntimeUnity.dashboardAPI.CreateProject("Shoot");
            var take = await StudioRuntimeUnity.dashboardAPI.CreateScene(project.project_id, "Take 1");
            var tile = NewTile(scene, take);
            await tile.UpdateStudioData(Serilog.Log.Logger, StudioRuntimeUnity.dashboardAPI, StudioRuntimeUnity.teamAPI, StudioRuntimeUnity.activeUser);

            Assert.Equal("Updated just now by Ada Lovelace</b>", tile.DescriptionText);
            Assert.Equal("Shoot", tile.ProjectName);
            Assert.True(tile.IsAvailableToOpen);

            Click(tile, "Rename scene");
            Assert.Equal("Take 1", scene.NameInput.text);
            scene.TypeNameAndSubmit("Take 2");
            Assert.Equal(new[] { "Take 2" }, BackendSceneNames(backend));

            Click(tile, "Copy scene");
            scene.TypeNameAndSubmit("Take 2 (copy)");
            Assert.Equal(new[] { "Take 2", "Take 2 (copy)" }, BackendSceneNames(backend));

            Click(tile, "Delete scene");
            Assert.True(scene.Confirmation.IsVisible);
            Assert.Equal("Are you sure you want to delete the scene <b>Take 2</b>?", scene.Confirmation.Message);
            Assert.Equal(2, StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Count);
            scene.Confirmation.Confirm();
            WaitUntil(() => StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Count == 1);
            Assert.Equal(new[] { "Take 2 (copy)" }, BackendSceneNames(backend));
        }
    }
}
