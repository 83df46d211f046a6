/*
 * Saves humanoid bone maps as team presets, then loads one through the character details UI and
 * applies it. Saving twice under one name leaves a single preset holding the second map. The load
 * panel is assembled by hand from inactive objects and wired through private fields. It is then
 * stepped frame by frame until the team's presets have loaded. Switching to another team at the
 * end shows that presets are kept per team.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.HumanoidMappingStoring;
using Entities;
using Entities.Character.Humanoid;
using Entities.Components;
using Entities.ExposedDetails;
using Entities.Persistence;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView;
using Studio2.Scripts.Views.DetailsView.Cells;
using Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent;
using Studio2.Tests.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using EntityTypes.Animation;
using GarmeDor.models.ValueObjects;
using Xunit;

namespace Studio2.Tests.Team
{
    [Collection(TeamBackendCollection.NAME)]
    public class HumanoidMapPresetsTests
    {
        [Fact]
        public async Task HumanoidMapsAreKeptPerTeamAndSavingUnderAUsedNameReplacesTheMap()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            var otherTeam = backend.Teams.CreateTeam("Studio B");
            backend.Teams.AddTeamMember(otherTeam.id, TeamBackendFixture.LOCAL_USER_ID, "creator");

            // The name inside the map object is replaced by the preset name. The second save under
            // "Rig A" replaces the first, so only root_hips and head survive.
            await StudioRuntimeUnity.CreateHumanoidMapPreset("Rig A", new HumanoidCharacterBoneMap("unsaved", new Dictionary<HumanBodyBone, string> { [HumanBodyBone.Hips] = "pelvis" }));
            await StudioRuntimeUnity.CreateHumanoidMapPreset("Rig A", new HumanoidCharacterBoneMap("unsaved", new Dictionary<HumanBodyBone, string> { [HumanBodyBone.Hips] = "root_hips", [HumanBodyBone.Head] = "head" }));
            var maps = await StudioRuntimeUnity.ListTeamCharacterHumanoidMaps();

            var map = Assert.Single(maps);
            Assert.Equal("Rig A", map.name);
            Assert.Equal("root_hips", map.boneNames[HumanBodyBone.Hips]);
            Assert.Equal("head", map.boneNames[HumanBodyBone.Head]);

            // the load panel opened from a character's humanoid panel lists the conventions and the team's map; the map chosen is applied
            var world = new World();
            // A character with a humanoid component and a child entity named root_hips, which is
            // the hips bone name in the surviving map.
            var character = new Entity("Character");
            var humanoid = new HumanoidComponent();
            character.AddComponent(humanoid);
            var hips = new Entity("root_hips");
            character.AddChild(hips);
            world.AddEntity(character);
            // Objects are created inactive so prefab sources and private fields can be set before
            // they activate. Unity defers a component's startup on an inactive object until it is
            // activated.
            var root = UnityHost.NewInactive("Details");
            var row = UnityHost.NewInactive("Row", root.transform);
            row.AddComponent<SelectedListDataViewGenericEntry>();
            var panel = UnityHost.NewInactive("LoadPanel", root.transform).AddComponent<HumanoidMappingStoringLoadFloatingPanel>();
            // Each of the panel's two preset lists gets an instancer that clones the row object.
            // The strings must match the panel's field names exactly.
            foreach (var list in new[] { "conventionalPresetsGenericInstancer", "userPresetsGenericInstancer" })
            {
                var instancer = UnityHost.NewInactive(list, panel.transform).AddComponent<SelectListGenericInstancer>();
                UnityHost.SetField(instancer, "prefabSource", row);
                UnityHost.SetField(panel, list, instancer);
                instancer.gameObject.SetActive(true);
            }
            var cells = root.AddComponent<StudioComponentManager>();
            UnityHost.SetField(cells, "prefabSource", UnityHost.NewInactive("Cell", root.transform).AddComponent<DetailsPropertyCell>().gameObject);
            var humanoidPanel = root.AddComponent<HumanoidComponentPanel>();
            UnityHost.SetField(humanoidPanel, "visualPanel", root.AddComponent<CharacterizationPanel>());
            UnityHost.SetField(humanoidPanel, "studioComponentManager", cells);
            panel.gameObject.SetActive(true);
            root.SetActive(true);
            // One frame lets the activated components start before the panel is given the
            // humanoid's properties.
            UnityPlayerLoop.RunFrame(0.02f);
            humanoidPanel.SetData(ExposedPropertyFactory.GetProperties(humanoid, world));

            humanoidPanel.OpenLoadPanel();
            SelectedListDataViewGenericEntry[] rows = null;
            // Runs at most 400 frames with a 5 ms sleep each. It stops once the team presets have
            // finished loading and at least three rows exist: two convention rows plus Rig A.
            // Inactive rows are counted too.
            for (var i = 0; i < 400 && (panel.IsLoadingUserPresets || (rows = panel.GetComponentsInChildren<SelectedListDataViewGenericEntry>(true)).Length < 3); i++)
            {
                UnityPlayerLoop.RunFrame(0.02f);
                Thread.Sleep(5);
            }
            Assert.Equal(new[] { "Motion Library Convention", "Human Ik Convention", "Rig A" }, rows.Select(r => r.value.displayName));
            // Selecting the first row sets the panel's selection to the first convention.
            // Selecting the third row then picks the team map, which ApplyBoneMap applies.
            rows[0].RequestSelect();
            Assert.Equal(ActiveMapSelection.MOTION_LIBRARY, panel.selectedMapEnum);
            rows[2].RequestSelect();
            panel.ApplyBoneMap();
            // The hips resolve to the root_hips child. The first save's name, pelvis, would have
            // matched no child.
            Assert.Same(hips, humanoid.GetBoneEntity(HumanBodyBone.Hips));
            Object.DestroyImmediate(root);

            // The other team has the local user as a member but no presets of its own, so its list
            // is empty.
            await StudioRuntimeUnity.RequestTeamChange(new TeamId(otherTeam.id));
            Assert.Empty(await StudioRuntimeUnity.ListTeamCharacterHumanoidMaps());
        }
    }
}
