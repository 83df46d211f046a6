/*
 * Checks that the presets list shows only the selected team's presets. A preset made in the
 * personal team gives one row, switching to a second team empties the list, and switching back
 * brings the row again. The list is hosted by hand with a row template, and one frame of the
 * player loop runs after each change so the rows catch up.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities.Components;
using Entities.Helper;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Managers;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    [Collection(TeamBackendCollection.NAME)]
    public class ActorPresetsListTests
    {
        [Fact]
        public async Task F2_ThePresetsListFollowsTheSelectedTeam()
        {
            using var backend = new TeamBackendFixture();
            var tracking = new StudioMixPanelTrackingManagerDummy();
            // what the start creates (StartUsageTracking)
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.mixPanelTrackingManager)).SetValue(null, tracking);
            // Puts a presets manager built on the dummy tracker into the runtime's static
            // property, since nothing else in this test creates it.
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.actorProfilePresetsManager))
                .SetValue(null, new ActorProfilePresetsManager(tracking));
            await backend.SignIn();
            // Player prefs are loaded only if no earlier test sharing the runtime has loaded them.
            if (StudioRuntimeUnity.playerPrefs == null)
            {
                StudioRuntimeUnity.LoadPlayerPrefs();
            }
            StudioRuntimeUnity.StartSceneServices();
            var template = UnityHost.NewInactive("PresetEntry");
            template.AddComponent<ActorProfilePresetListEntry>();
            template.SetActive(true);
            // The list is built inactive and switched on only after its prefabSource field holds
            // the row template, so its start-up code sees it.
            var listObject = UnityHost.NewInactive("PresetsList");
            var list = listObject.AddComponent<ActorProfilePresetsListManager>();
            UnityHost.SetField(list, "prefabSource", template);
            listObject.SetActive(true);
            // Kept so the test can switch back to the first team at the end.
            var personalTeam = StudioRuntimeUnity.selectedTeamId;
            var measurements = ActorProfileHelper.CreateDefaultMeasurements();
            await StudioRuntimeUnity.actorProfilePresetsManager.CreateActorProfilePreset(
                new ActorProfileData("Ada", new EntityTypes.Color.Color(1f, 0.5f, 0f, 1f), measurements));
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Single(listObject.GetComponentsInChildren<ActorProfilePresetListEntry>());
            // A second team with the local user as member and no presets.
            var studioB = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(studioB.id, TeamBackendFixture.LOCAL_USER_ID, "member");

            await StudioRuntimeUnity.RequestTeamChange(new TeamId(studioB.id));
            UnityPlayerLoop.RunFrame(0.02f);                  // the list's rows follow on the main thread
            Assert.False(list.HasEntries);
            Assert.Empty(listObject.GetComponentsInChildren<ActorProfilePresetListEntry>());

            await StudioRuntimeUnity.RequestTeamChange(personalTeam);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal("Ada", Assert.Single(listObject.GetComponentsInChildren<ActorProfilePresetListEntry>()).ActorProfileName);
            // Destroyed so the rows don't stay in the scene for the next test.
            Object.DestroyImmediate(listObject);
            Object.DestroyImmediate(template);
        }
    }
}
