using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Character.Humanoid;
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

            await StudioRuntimeUnity.CreateHumanoidMapPreset("Rig A", new HumanoidCharacterBoneMap("unsaved", new Dictionary<HumanBodyBone, string> { [HumanBodyBone.Hips] = "pelvis" }));
            await StudioRuntimeUnity.CreateHumanoidMapPreset("Rig A", new HumanoidCharacterBoneMap("unsaved", new Dictionary<HumanBodyBone, string> { [HumanBodyBone.Hips] = "root_hips", [HumanBodyBone.Head] = "head" }));
            var maps = await StudioRuntimeUnity.ListTeamCharacterHumanoidMaps();

            var map = Assert.Single(maps);
            Assert.Equal("Rig A", map.name);
            Assert.Equal("root_hips", map.boneNames[HumanBodyBone.Hips]);
            Assert.Equal("head", map.boneNames[HumanBodyBone.Head]);

            await StudioRuntimeUnity.RequestTeamChange(new TeamId(otherTeam.id));
            Assert.Empty(await StudioRuntimeUnity.ListTeamCharacterHumanoidMaps());
        }
    }
}
