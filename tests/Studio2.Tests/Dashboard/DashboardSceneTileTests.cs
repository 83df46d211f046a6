/*
 * Drives the dashboard's selected-team view and its Projects panel against the team backend,
 * builds the canvas objects by hand, and runs frames until the tiles catch up. Helpers read the
 * backend's scene names directly, assemble the team view around a tile prefab, create a project
 * with a scene as another client would, and click entries in a tile's context menu. The first test
 * renames, copies, resizes and deletes through tile menus and then switches team. The second opens
 * a project from its tile and creates a scene in it. Most asserts compare the tiles with what the
 * backend lists.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using StudioRuntimes.Managers;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.UI;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Dashboard
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these tests never overlap others
    /// that use the same backend and globals.
    /// </summary>
    [Collection(TeamBackendCollection.NAME)]
    public class DashboardSceneTileTests
    {
        internal static string[] BackendSceneNames(TeamBackendFixture backend)
        {
            // Queries the backend as the local user instead of going through the program, so the
            // asserts check what was really stored.
            var answer = backend.ExecuteAs(TeamBackendFixture.LOCAL_USER_ID, "query($team_id: ID!) { listTeamScenes(team_id: $team_id) { name } }",
                new JObject { ["team_id"] = StudioRuntimeUnity.selectedTeamId.Value });
            // Sorted the same way as TileNames, so the two arrays can be compared directly.
            return answer["data"]["listTeamScenes"].Select(s => (string)s["name"]).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The dashboard's view of the selected team as the canvas holds it, its scene tiles (100 wide, 10 apart) in a row of
        /// the team view's scene list.
        /// </summary>
        internal static DashboardSelectedTeamInstancer AddSelectedTeamView(DashboardScene scene)
        {
            // Prefabs come from the scene's inactive holder, so their DashboardSceneEntry only
            // wakes in the copies.
            var tilePrefab = scene.NewPrefab("SceneTile");
            tilePrefab.AddComponent<DashboardSceneEntry>();
            // The asserts on the resize rely on this width and on the 10 spacing below: two tiles
            // take 100 + 10 + 100 = 210.
            tilePrefab.AddComponent<LayoutElement>().minWidth = 100f;
            var teamPrefab = scene.NewPrefab("TeamView");
            teamPrefab.AddComponent<GenericTeamEntry>();
            // Each object is configured while inactive and activated only after its fields are
            // set, so its components wake with their references in place.
            var scenesObject = UnityHost.NewInactive("Scenes", teamPrefab.transform);
            scenesObject.AddComponent<RectTransform>();
            scenesObject.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
            // SetField takes the field name as a string, so a rename of prefabSource in the
            // component breaks this wiring.
            UnityHost.SetField(scenesObject.AddComponent<DashboardSceneManager>(), "prefabSource", tilePrefab);
            scenesObject.SetActive(true);
            // teamPrefab, with its own Scenes list and tile manager, is this view's prefabSource.
            // The team switch in the first test checks that only one DashboardSceneManager is left
            // under it.
            var teamView = UnityHost.NewInactive("SelectedTeam", scene.Root.transform).AddComponent<DashboardSelectedTeamInstancer>();
            UnityHost.SetField(teamView, "prefabSource", teamPrefab);
            teamView.gameObject.SetActive(true);
            return teamView;
        }

        /// <summary>Creates a project with one scene in a team on the backend, as the user does in another Studio; answers its id.</summary>
        internal static string CreateProjectWithScene(TeamBackendFixture backend, string userId, string teamId, string project, string scene)
        {
            // Runs as the given user directly on the backend, bypassing the program's dashboard
            // API.
            var projectId = (string)backend.ExecuteAs(userId, "mutation($team_id: ID!, $name: String!) { createProject(team_id: $team_id, name: $name) { project_id } }",
                new JObject { ["team_id"] = teamId, ["name"] = project })["data"]["createProject"]["project_id"];
            // The scene goes into the project just made, using the project_id read from the first
            // answer.
            backend.ExecuteAs(userId, "mutation($team_id: ID!, $project_id: ID!, $name: String!) { createScene(team_id: $team_id, project_id: $project_id, name: $name) { scene_id } }",
                new JObject { ["team_id"] = teamId, ["project_id"] = projectId, ["name"] = scene });
            return projectId;
        }

        private static void Click(DashboardSceneEntry tile, string menuItem)
        {
            // The menu is opened before the click. Single throws if no menu item, or more than
            // one, carries that exact name.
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
            // Fresh prefs, so no setting left by another test, such as showOwnScenesOnly, hides
            // scenes.
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            await backend.SignIn();
            // The project and scene exist before the view is built, so the view's first frames
            // must list them.
            var project = await StudioRuntimeUnity.dashboardAPI.CreateProject("Shoot");
            await StudioRuntimeUnity.dashboardAPI.CreateScene(project.project_id, "Take 1");
            var teamView = AddSelectedTeamView(scene);
            DashboardSceneEntry[] Tiles() => teamView.GetComponentsInChildren<DashboardSceneEntry>();
            DashboardSceneEntry Tile(string name) => Tiles().Single(t => t.SceneName == name);
            string[] TileNames() => Tiles().Select(t => t.SceneName).OrderBy(n => n).ToArray();
            // Also waits for ProjectName to be filled, since the next asserts read it.
            RunFramesUntil(() => Tiles().Length == 1 && Tile("Take 1").ProjectName != null);
            Assert.Equal("Updated just now by Ada Lovelace</b>", Tile("Take 1").DescriptionText);
            Assert.Equal("Shoot", Tile("Take 1").ProjectName);

            Click(Tile("Take 1"), "Rename scene");
            Assert.Equal("Take 1", scene.NameInput.text);
            // TypeNameAndSubmit waits until the popup stops submitting, so the backend already has
            // the new name without any frames being run.
            scene.TypeNameAndSubmit("Take 2");
            Assert.Equal(new[] { "Take 2" }, BackendSceneNames(backend));

            Click(Tile("Take 2"), "Copy scene");
            scene.TypeNameAndSubmit("Take 2 (copy)");
            // The copy reaches the tiles only in later frames, so frames run before the backend
            // and the tiles are compared.
            RunFramesUntil(() => Tiles().Length == 2);
            Assert.Equal(new[] { "Take 2", "Take 2 (copy)" }, BackendSceneNames(backend));
            Assert.Equal(BackendSceneNames(backend), TileNames());
            var viewport = teamView.gameObject.GetComponentInChildren<DashboardSceneManager>().GetComponent<RectTransform>();
            viewport.sizeDelta = new Vector2(150f, 100f);   // room for one tile (100 wide, 10 apart)
            RunFramesUntil(() => Tiles().Length == 1);
            // 300 wide holds the 210 that two tiles need, so the second tile comes back.
            viewport.sizeDelta = new Vector2(300f, 100f);
            RunFramesUntil(() => Tiles().Length == 2);

            Click(Tile("Take 2"), "Delete scene");
            Assert.Equal("Are you sure you want to delete the scene <b>Take 2</b>?", scene.Confirmation.Message);
            // The backend loses the scene only after Confirm, and the tile goes only in the frames
            // after that.
            scene.Confirmation.Confirm();
            RunFramesUntil(() => Tiles().Length == 1);
            Assert.Equal(new[] { "Take 2 (copy)" }, BackendSceneNames(backend));
            Assert.Equal(BackendSceneNames(backend), TileNames());

            var team = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "owner");
            // The user owns Studio B. After the switch, the project and scene created next belong
            // to the newly selected team.
            await StudioRuntimeUnity.RequestTeamChange(new TeamId(team.id));
            await StudioRuntimeUnity.dashboardAPI.CreateScene((await StudioRuntimeUnity.dashboardAPI.CreateProject("Dance")).project_id, "Salsa");
            // Requiring exactly one DashboardSceneManager checks that the view was rebuilt for
            // Studio B, with no copy of the old team view left beside the new one.
            RunFramesUntil(() => TileNames().SequenceEqual(new[] { "Salsa" }) && teamView.GetComponentsInChildren<DashboardSceneManager>().Length == 1);
        }

        // B5, A9: the Projects panel lists the team's projects as tiles; a click on one opens the project's panel with its
        // scenes, the crash metadata naming the project, and New scene there creates a scene in the project; leaving the
        // panel closes the project.
        [Fact]
        public async Task AProjectTileOpensTheProjectsScenesWhereNewSceneCreatesOne()
        {
            using var backend = new TeamBackendFixture();
            var team = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "owner");
            // Both projects are made as the local user before sign-in, so the Projects panel later
            // lists the two of them.
            var shootId = CreateProjectWithScene(backend, TeamBackendFixture.LOCAL_USER_ID, team.id, "Shoot", "Take 1");
            CreateProjectWithScene(backend, TeamBackendFixture.LOCAL_USER_ID, team.id, "Dance", "Salsa");
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            await backend.SignIn();
            // the crash metadata as the start keeps it
            using var crashMetadata = new ExceptionManager(new StudioSceneManager(Path.GetTempPath()), StudioUIManager.config.selectedProject);
            using var scene = new DashboardScene();
            var projectPrefab = scene.NewPrefab("ProjectTile");
            projectPrefab.AddComponent<DashboardProjectEntry>();
            // Uses the same inactive-prefab pattern as the scene tiles.
            var projects = UnityHost.NewInactive("Projects", scene.Root.transform).AddComponent<DashboardProjectManager>();
            UnityHost.SetField(projects, "prefabSource", projectPrefab);
            projects.gameObject.SetActive(true);
            var teamView = AddSelectedTeamView(scene);
            DashboardProjectEntry[] ProjectTiles() => projects.GetComponentsInChildren<DashboardProjectEntry>();
            string[] SceneTileNames() => teamView.GetComponentsInChildren<DashboardSceneEntry>().Select(t => t.SceneName).OrderBy(n => n).ToArray();

            // Both lists fill only over frames: two project tiles, and the team's two scenes, Take
            // 1 and Salsa.
            UnityHost.InFrame(() => scene.Dashboard.SetSelectedPanel(DashboardPanelsEnum.Projects));
            RunFramesUntil(() => ProjectTiles().Length == 2 && SceneTileNames().Length == 2);
            Assert.Equal(new[] { "Dance", "Shoot" }, ProjectTiles().Select(t => t.ProjectName).OrderBy(n => n));
            UnityHost.InFrame(() => ProjectTiles().Single(t => t.ProjectName == "Shoot").OpenProject());
            // Opening Shoot narrows the scene tiles to that project's Take 1 and switches the UI
            // context to the dashboard scenes context.
            RunFramesUntil(() => SceneTileNames().SequenceEqual(new[] { "Take 1" }));
            Assert.Equal(UiContextManager.UiContext.DashboardScenesContext, StudioUIManager.uiContextManager.uiContext.Value);
            Assert.Equal(shootId, CrashReportHandler.GetUserMetadata("projectId"));

            Assert.True(scene.Dashboard.NewSceneButtonAvailable);
            UnityHost.InFrame(scene.Dashboard.OpenCreateNewScenePanel);
            scene.TypeNameAndSubmit("Take 2");
            // The new scene is created inside the open project, so it must carry Shoot's
            // project_id.
            RunFramesUntil(() => SceneTileNames().SequenceEqual(new[] { "Take 1", "Take 2" }));
            Assert.Equal(shootId, StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Single(s => s.name == "Take 2").project_id.Value);

            UnityHost.InFrame(() => scene.Dashboard.SetSelectedPanel(DashboardPanelsEnum.Projects));
            // Leaving for Projects clears selectedProject at once. The scene tiles widen to all
            // three team scenes only over the following frames.
            Assert.Null(StudioUIManager.config.selectedProject.Value);
            RunFramesUntil(() => SceneTileNames().Length == 3);
        }
    }
}
