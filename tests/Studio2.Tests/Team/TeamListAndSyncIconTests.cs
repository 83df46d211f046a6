/*
 * Signs the local user in to a team backend that has three teams, then builds a header with a team
 * list, the sync popup and a sync icon, and drives Unity frames until each expected state appears.
 * The team list must show every team except the selected one, each with its plan, and selecting an
 * entry must switch the team and rebuild the list. After the server is disposed, the icon must
 * report offline and open the popup once. A second icon created later must not reopen it. The
 * helpers put the sync popup and sprites in place before any icon is built, because the icon looks
 * both up when it starts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.HeaderView;
using Studio2.Tests.UI;
using StudioRuntimes.Managers;
using UnityEngine;
using Xunit;
using static Studio2.Tests.Dashboard.DashboardTests;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class TeamListAndSyncIconTests
    {
        /// <summary>The scene's sync-state sprites and the sync popup, which every header's sync icon opens.</summary>
        private static void HostSyncPopupAndIcons(GameObject root)
        {
            // Each status gets its own sprite instance, because a later check compares the icon's
            // sprite to the Offline one by reference.
            var icons = new StudioIconManagerConfig();
            foreach (var status in new[] { SyncStatus.Online, SyncStatus.Syncing, SyncStatus.Offline, SyncStatus.Error })
            {
                icons.connectionStatusIcons[status] = Sprite.Create(null, new Rect(0, 0, 4, 4), Vector2.zero);
            }
            // The config goes into the component's private field by name, so renaming that field
            // breaks this helper only when the test runs.
            UnityHost.SetField(root.AddComponent<StudioIconManager>(), "config", icons);
            // The object starts inactive so that the popup component exists before its object is
            // enabled and its Unity start-up callbacks run.
            UnityHost.NewInactive("SyncStatusPopUpPanel", root.transform).AddComponent<SyncStatusPopUpPanel>().gameObject.SetActive(true);
        }

        private static OnlineStatusIconController NewSyncIcon(Transform header)
        {
            // Both components are wired while the object is still inactive, so the hook is already
            // assigned when the icon's Awake and OnEnable run.
            var iconObject = UnityHost.NewInactive("OnlineStatusIcon", header);
            var hook = iconObject.AddComponent<FloatingPanelHookOnRequest>();
            UnityHost.SetField(hook, "panelIdentity", FloatingPanelIdentity.SYNC_STATUS_PANEL);
            var icon = iconObject.AddComponent<OnlineStatusIconController>();
            UnityHost.SetField(icon, "syncStatusHook", hook);
            iconObject.SetActive(true);
            // One 0.02 s frame lets the icon start and read the current sync state before the
            // caller inspects it.
            UnityPlayerLoop.RunFrame(0.02f);
            return icon;
        }

        // B4: the team list shows the signed-in user's other teams with their plans and a click switches the team; the sync
        // icon follows the sync state (the runtime notices going offline by itself), and the first time Studio goes offline its popup opens, once.
        [Fact]
        public async Task TheTeamListSwitchesTeamAndTheSyncIconOpensItsPopupTheFirstTimeOffline()
        {
            using var backend = new TeamBackendFixture();
            // The user becomes creator of Studio B, which gets a pro license, and viewer of Studio
            // C, in addition to the user's own team.
            var studioB = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(studioB.id, TeamBackendFixture.LOCAL_USER_ID, "creator");
            var pro = Stubs.Servers.TeamOperations.FreeEntitlements();
            pro["plan"] = "pro";
            backend.Teams.SetTeamLicense(studioB.id, pro);
            backend.Teams.AddTeamMember(backend.Teams.CreateTeam("Studio C").id, TeamBackendFixture.LOCAL_USER_ID, "viewer");
            await backend.SignIn();
            // After sign-in Studio B is the selected team, so the list must show only the other
            // two teams.
            Assert.Equal("Studio B", StudioUIManager.config.selectedTeam.Value.name);
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());

            var runtime = new GameObject("StudioRuntimeUnity").AddComponent<StudioRuntimeUnity>();
            // The root stays inactive until every child is wired, so no component starts with
            // unassigned fields.
            var root = UnityHost.NewInactive("Header");
            var teamPrefab = new GameObject("TeamEntry");
            teamPrefab.AddComponent<GenericTeamEntry>();
            var teamList = UnityHost.NewInactive("TeamList", root.transform).AddComponent<TeamEntriesManager>();
            UnityHost.SetField(teamList, "prefabSource", teamPrefab);
            teamList.gameObject.SetActive(true);
            HostSyncPopupAndIcons(root);
            root.SetActive(true);
            var icon = NewSyncIcon(root.transform);
            var popup = FloatingPanel.Get<SyncStatusPopUpPanel>(FloatingPanelIdentity.SYNC_STATUS_PANEL);
            try
            {
                // Only entries whose GameObject is active count, so inactive children under the
                // list are ignored.
                GenericTeamEntry[] Shown() => teamList.GetComponentsInChildren<GenericTeamEntry>().Where(e => e.gameObject.activeSelf).ToArray();
                // Plan names arrive after the entries are built, so frames run until both entries
                // exist and each has a plan.
                RunFramesUntil(() => Shown().Length == 2 && Shown().All(e => e.TeamPlanName != null));
                Assert.Equal(new[] { "Ada's team: Free plan", "Studio C: Free plan" }, Shown().Select(e => $"{e.displayName}: {e.TeamPlanName}"));
                Assert.Equal("Up to date", icon.TooltipText);

                var teamDataLoaded = false;
                // The handler records success only when the loaded data belongs to the newly
                // chosen team. It is subscribed before the click so the event cannot be missed.
                EventHandler onTeamDataLoaded = (_, _) => teamDataLoaded = StudioUIManager.config.selectedTeam.Value.name == "Ada's team";
                StudioRuntimeUnity.onTeamDataLoaded += onTeamDataLoaded;
                Shown().First().RequestSelect();
                RunFramesUntil(() => teamDataLoaded && Shown().Length == 2 && Shown().All(e => e.TeamPlanName != null));
                // The event is static, so the handler is removed to keep it from outliving this
                // test.
                StudioRuntimeUnity.onTeamDataLoaded -= onTeamDataLoaded;
                Assert.Equal("Ada's team", StudioUIManager.config.selectedTeam.Value.name);
                // Studio B now appears as an entry, with the pro plan set on its license.
                Assert.Equal(new[] { "Studio B: Pro plan", "Studio C: Free plan" }, Shown().Select(e => $"{e.displayName}: {e.TeamPlanName}"));

                // Disposing the server cuts every request; the runtime has to notice on its own.
                backend.Server.Dispose();
                WaitUntil(() =>
                {
                    // Each poll advances half a second of game time so that the runtime's
                    // connectivity checks get a chance to run.
                    UnityPlayerLoop.RunFrame(0.5f);
                    return icon.TooltipText != "Up to date";
                });
                Assert.Equal("No connection - changes will be synced next time you go online", icon.TooltipText);
                Assert.Same(StudioIconManager.Config.connectionStatusIcons[SyncStatus.Offline], icon.StatusIcon);
                Assert.True(popup.IsVisible);
                Assert.True(popup.IsFirstTimeOffline);
                Assert.Equal(SyncStatus.Offline, popup.SyncStatus);

                // The popup is closed, and a fresh icon is created while still offline. It shows
                // the offline text but must not open the popup again, because the popup opens only
                // the first time Studio goes offline.
                popup.CloseFloatingPanel();
                var nextIcon = NewSyncIcon(root.transform);
                Assert.Equal("No connection - changes will be synced next time you go online", nextIcon.TooltipText);
                Assert.False(popup.IsVisible);
            }
            finally
            {
                // These objects are destroyed even when an assertion fails. The prefab and the
                // runtime object are not under the root, so each one is destroyed separately.
                UnityEngine.Object.DestroyImmediate(root);
                UnityEngine.Object.DestroyImmediate(runtime.gameObject);
                UnityEngine.Object.DestroyImmediate(teamPrefab);
            }
        }
    }
}
