/*
 * Builds the dashboard canvas that the dashboard tests share, provides their waiting helpers, and
 * tests the dashboard panel. DashboardScene creates shortcuts, the create/rename popup with its
 * name input, a confirmation dialog and the dashboard panel. Each is wired while inactive, and the
 * root is activated last; Dispose destroys the whole tree. WaitUntil polls a condition and fails
 * after 10 seconds, while RunFramesUntil runs one frame before each check. The tests cover tab
 * switching, creation through the popup, the offline state, and a creator's rights over another
 * member's scene.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using StudioRuntimes.Managers;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Dashboard
{
    [Collection(TeamBackendCollection.NAME)]
    public class DashboardTests
    {
        /// <summary>The dashboard canvas as the scene holds it: shortcuts, the create/rename popup and the dashboard panel.</summary>
        internal sealed class DashboardScene : IDisposable
        {
            public GameObject Root { get; } = UnityHost.NewInactive("DashboardCanvas");
            public DashboardPanelManager Dashboard { get; }
            public CreateUpdateDashboardAssetPanel AssetPanel { get; }
            public TMP_InputField NameInput { get; }
            public ConfirmationDialogPanel Confirmation { get; }
            private readonly Transform _prefabs;

            public DashboardScene()
            {
                // Every child is created inactive and activated only after its fields are set,
                // with Root activated last.
                Root.AddComponent<ShortcutsManager>();
                var panelObject = UnityHost.NewInactive("CreateUpdateDashboardAssetPanel", Root.transform);
                NameInput = UnityHost.NewInactive("NameInput", panelObject.transform).AddComponent<TMP_InputField>();
                NameInput.gameObject.SetActive(true);
                AssetPanel = panelObject.AddComponent<CreateUpdateDashboardAssetPanel>();
                // The popup reads the typed name through this field, which is set by its string
                // name.
                UnityHost.SetField(AssetPanel, "nameInputField", NameInput);
                panelObject.SetActive(true);
                Confirmation = UnityHost.NewInactive("ConfirmationDialogPanel", Root.transform).AddComponent<ConfirmationDialogPanel>();
                Confirmation.gameObject.SetActive(true);
                Dashboard = UnityHost.NewInactive("DashboardPanel", Root.transform).AddComponent<DashboardPanelManager>();
                Dashboard.gameObject.SetActive(true);
                // Never activated, unlike the other children, so prefabs placed under it stay
                // asleep.
                _prefabs = UnityHost.NewInactive("Prefabs", Root.transform).transform;
                Root.SetActive(true);
            }

            /// <summary>A prefab of a list's entries, kept in an inactive holder of the canvas: its components wake in the copies.</summary>
            public GameObject NewPrefab(string name)
            {
                var prefab = new GameObject(name);
                // With false, the prefab keeps its local position, rotation and scale instead of
                // being adjusted to hold its world position.
                prefab.transform.SetParent(_prefabs, false);
                return prefab;
            }

            public void TypeNameAndSubmit(string name)
            {
                NameInput.text = name;
                NameInput.OnSubmit(null);
                NameInput.OnSubmit(null);
                // WaitUntil runs no frames, so callers can read backend and dashboard data right
                // after this returns, but tiles still need RunFramesUntil.
                WaitUntil(() => !AssetPanel.IsSubmitting);
            }

            public void Dispose()
            {
                // Destroys the canvas and everything under it, the prefab holder included, at
                // once.
                UnityEngine.Object.DestroyImmediate(Root);
            }
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // Time is checked only after a false condition, so a condition that is already
                // true returns at once.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "condition not reached in time");
                // The 10 ms sleep lets work on other threads go on between checks.
                Thread.Sleep(10);
            }
        }

        /// <summary>Runs frames of the Unity stand-in (the list views create their entries in them) until the condition holds.</summary>
        internal static void RunFramesUntil(Func<bool> condition)
        {
            WaitUntil(() =>
            {
                // Each check costs one frame of 0.02 seconds, even when the condition is already
                // true.
                UnityPlayerLoop.RunFrame(0.02f);
                return condition();
            });
        }

        // B5: the dashboard, waking after the sign-in (as at the start), greets the user in the team; tabs switch the UI
        // context's panel; a new project and a scene in it are created through the popup; offline, the Motion Library tab is
        // unavailable with its reason.
        [Fact]
        public async Task TabsSwitchThePanelAndProjectsAndScenesAreCreatedFromTheDashboard()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            using var scene = new DashboardScene();
            var dashboard = scene.Dashboard;

            // The ?. and == true keep the condition false while GreetingsText is still null.
            RunFramesUntil(() => dashboard.GreetingsText?.EndsWith(", Ada") == true);
            Assert.Equal("Ada's team", dashboard.TeamName);
            Assert.True(dashboard.CanAddProjectAndScenes);
            // Called outside a frame: the UI context's selected panel changes at once.
            dashboard.SetSelectedPanel(DashboardPanelsEnum.Projects);
            Assert.Equal(DashboardPanelsEnum.Projects, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
            Assert.True(dashboard.NewProjectButtonAvailable);

            dashboard.OpenCreateNewProjectPanel();
            Assert.True(scene.AssetPanel.IsVisible);
            Assert.Equal("Create project", scene.AssetPanel.TitleText);
            scene.TypeNameAndSubmit("Shoot");
            // Single fails if the submit made no project named Shoot, or made two.
            var project = StudioRuntimeUnity.dashboardAPI.dashboardData.projects.Single(p => p.name == "Shoot");
            Assert.False(scene.AssetPanel.IsVisible);

            // Selecting the project and the SingleProject panel is what makes New scene available
            // and places the scene in that project.
            StudioUIManager.config.selectedProject.Value = project;
            dashboard.SetSelectedPanel(DashboardPanelsEnum.SingleProject);
            Assert.True(dashboard.NewSceneButtonAvailable);
            dashboard.OpenCreateNewScenePanel();
            scene.TypeNameAndSubmit("Take 1");
            Assert.Equal(project.project_id, StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Single(s => s.name == "Take 1").project_id);

            dashboard.GoToDashboardHome();
            Assert.Null(StudioUIManager.config.selectedProject.Value);
            backend.Server.Dispose();
            // With the server disposed, this connectivity check puts the program offline before
            // the Motion Library tab is chosen.
            await ((InternetConnectivityManager)StudioRuntimeUnity.internetConnectivityManager).CheckConnectivity();
            dashboard.SetSelectedPanel(DashboardPanelsEnum.MotionLibrary);

            Assert.True(dashboard.IsConnectionOffline);
            Assert.False(dashboard.IsMotionLibraryTabAvailable);
            Assert.True(dashboard.IsProjectTabAvailable);
            Assert.Equal("Not available while offline", dashboard.PanelUnavailableText);
        }
            /// <summary>
            /// In a team owned by another member, a creator's edit does not show the popup. A copy
            /// does show it, with the name prefilled and " (copy)" appended, and the original is
            /// left unchanged.
            /// </summary>
            [Fact]
        public async Task ACreatorMayCopyButNotRenameAnotherMembersScene()
        {
            using var backend = new TeamBackendFixture();
            using var scene = new DashboardScene();
            await backend.SignIn();
            var team = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(team.id, TeamBackendFixture.LOCAL_USER_ID, "creator");
            // The other member (user-grace) owns the team and creates the scene, so the local user
            // is not its creator.
            backend.Teams.AddTeamMember(team.id, "user-grace", "owner", "grace@example.org", "Grace", "Hopper");
            DashboardSceneTileTests.CreateProjectWithScene(backend, "user-grace", team.id, "Grace's project", "Dance");
            await StudioRuntimeUnity.RequestTeamChange(new TeamId(team.id));
            // Single: after the switch, dashboardData holds only that member's one scene.
            var gracesScene = StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Single();

            scene.AssetPanel.OpenCreateUpdateScenePanel(ActionType.EDIT, StudioRuntimeUnity.activeUser, gracesScene);
            Assert.False(scene.AssetPanel.IsVisible);

            scene.AssetPanel.OpenCreateUpdateScenePanel(ActionType.COPY, StudioRuntimeUnity.activeUser, gracesScene);
            Assert.Equal("Dance (copy)", scene.NameInput.text);
            // Submits the prefilled name unchanged.
            scene.TypeNameAndSubmit(scene.NameInput.text);

            Assert.Equal(new[] { "Dance", "Dance (copy)" }, StudioRuntimeUnity.dashboardAPI.dashboardData.scenes.Select(s => s.name).OrderBy(n => n));
            // The object fetched before the copy still has its old name.
            Assert.Equal("Dance", gracesScene.name);
        }
    }
}
