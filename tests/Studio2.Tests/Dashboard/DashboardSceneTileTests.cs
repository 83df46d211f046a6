using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class DashboardSceneTileTests
    {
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

        // B5: the dashboard's view of the selected team (instantiated anew after a team switch) lists the team's scenes as
        // tiles the program sets up; a tile tells who updated its scene, and its menu renames, copies and deletes the scene
        // on the backend (the deletion once the user confirms it), the tiles following; the tiles shown are those that fit
        // the list's width as it is resized.
        [Fact]
        public async Task TheSelectedTeamsScenesAreTilesWhoseMenusRenameCopyAndDeleteThem()
        {
            using var backend = new TeamBackendFixture();
            using var scene = new DashboardScene();
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            await backend.SignIn();
            var project = await StudioRuntimeUnity.dashboardAPI.CreateProject("Shoot");
            await StudioRuntimeUnity.dashboardAPI.CreateScene(project.project_id, "Take 1");
            var tilePrefab = new GameObject("SceneTile");
            tilePrefab.AddComponent<DashboardSceneEntry>();
            tilePrefab.AddComponent<LayoutElement>().minWidth = 100f;
            var teamPrefab = new GameObject("TeamView");
            teamPrefab.AddComponent<GenericTeamEntry>();
            var scenesObject = UnityHost.NewInactive("Scenes", teamPrefab.transform);
            scenesObject.AddComponent<RectTransform>();
            scenesObject.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
            UnityHost.SetField(scenesObject.AddComponent<DashboardSceneManager>(), "prefabSource", tilePrefab);
            scenesObject.SetActive(true);
            var teamView = UnityHost.NewInactive("SelectedTeam", scene.Root.transform).AddComponent<DashboardSelectedTeamInstancer>();
            UnityHost.SetField(teamView, "prefabSource", teamPrefab);
            teamView.gameObject.SetActive(true);
            try
            {
                DashboardSceneEntry[] Tiles() => teamView.GetComponentsInChildren<DashboardSceneEntry>();
                DashboardSceneEntry Tile(string name) => Tiles().Single(t => t.SceneName == name);
                string[] TileNames() => Tiles().Select(t => t.SceneName).OrderBy(n => n).ToArray();
                RunFramesUntil(() => Tiles().Length == 1 && Tile("Take 1").ProjectName != null);
                Assert.Equal("Updated just now by Ada Lovelace</b>", Tile("Take 1").DescriptionText);
                Assert.Equal("Shoot", Tile("Take 1").ProjectName);

                Click(Tile("Take 1"), "Rename scene");
                Assert.Equal("Take 1", scene.NameInput.text);
                scene.TypeNameAndSubmit("Take 2");
                Assert.Equal(new[] { "Take 2" }, BackendSceneNames(backend));

                Click(Tile("Take 2"), "Copy scene");
                scene.TypeNameAndSubmit("Take 2 (copy)");
                RunFramesUntil(() => Tiles().Length == 2);
                Assert.Equal(new[] { "Take 2", "Take 2 (copy)" }, BackendSceneNames(backend));
                Assert.Equal(BackendSceneNames(backend), TileNames());
                var viewport = teamView.gameObject.GetComponentInChildren<DashboardSceneManager>().GetComponent<RectTransform>();
                viewport.sizeDelta = new Vector2(150f, 100f);   // room for one tile (100 wide, 10 apart)
                RunFramesUntil(() => Tiles().Length == 1);
                viewport.sizeDelta = new Vector2(300f, 100f);
                RunFramesUntil(() => Tiles().Length == 2);

                Click(Tile("Take 2"), "Delete scene");
                Assert.Equal("Are you sure you want to delete the scene <b>Take 2</b>?", scene.Confirmation.Message);
                scene.Confirmation.Confirm();
                RunFramesUntil(() => Tiles().Length == 1);
                Assert.Equal(new[] { "Take 2 (copy)" }, BackendSceneNames(backend));
                Assert.Equal(BackendSceneNames(backend), TileNames());

                var team = backend.Teams.CreateTeam("Studio B");
                backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "owner");
                await StudioRuntimeUnity.RequestTeamChange(new TeamId(team.id));
                await StudioRuntimeUnity.dashboardAPI.CreateScene((await StudioRuntimeUnity.dashboardAPI.CreateProject("Dance")).project_id, "Salsa");
                RunFramesUntil(() => TileNames().SequenceEqual(new[] { "Salsa" }) && teamView.GetComponentsInChildren<DashboardSceneManager>().Length == 1);
            }
            finally
            {
                Object.DestroyImmediate(tilePrefab);
                Object.DestroyImmediate(teamPrefab);
            }
        }
    }
}
