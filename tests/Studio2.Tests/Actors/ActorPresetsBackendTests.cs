/*
 * Checks the actor-profile preset calls of StudioRuntimeUnity against a signed-in team backend
 * fixture. One test shows that a free-plan team keeps a single preset until its licence is raised
 * to two. The other updates a preset under the id its creation returned, then deletes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Components;
using Entities.Helper;
using Studio2.Tests.Team;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Actors
{
    /// <summary>
    /// Shares the backend collection with the other signing-in tests, so xUnit runs them one after
    /// another over the same static runtime state.
    /// </summary>
    [Collection(TeamBackendCollection.NAME)]
    public class ActorPresetsBackendTests
    {
        /// <summary>
        /// Default measurements with only the height replaced and a fixed colour; both tests build
        /// their profiles here.
        /// </summary>
        private static ActorProfileData Profile(string name, float height)
        {
            var measurements = ActorProfileHelper.CreateDefaultMeasurements();
            measurements[ActorProfileHelper.Dimension.Height] = height;
            return new ActorProfileData(name, new EntityTypes.Color.Color(1f, 0.5f, 0f, 1f), measurements);
        }

        [Fact]
        public async Task TheTeamsPresetsStopAtItsPlansLimit()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();

            var id = await StudioRuntimeUnity.CreateActorProfilePreset(Profile("Ada", 1.68f));
            // On the free plan the second create must fail; any exception type passes.
            await Assert.ThrowsAnyAsync<Exception>(() => StudioRuntimeUnity.CreateActorProfilePreset(Profile("Bob", 1.85f)));
            var presets = await StudioRuntimeUnity.ListActorProfilePresets();
            var saved = Assert.Single(presets);
            Assert.Equal(id, saved.Id);
            Assert.Equal("Ada", saved.PresetData.Name);
            Assert.Equal(1.68f, saved.PresetData.GetTotalHeight(), 3);

            // A copy of the free entitlements, raised to the pro plan with a limit of two and set
            // on the selected team, lets the rejected profile be created.
            var pro = TeamOperations.FreeEntitlements();
            pro["plan"] = "pro";
            pro["actor_presets_limit"] = 2;
            backend.Teams.SetTeamLicense(StudioRuntimeUnity.selectedTeamId.Value, pro);
            await StudioRuntimeUnity.CreateActorProfilePreset(Profile("Bob", 1.85f));
            Assert.Equal(2, (await StudioRuntimeUnity.ListActorProfilePresets()).Count);
        }

        [Fact]
        public async Task AnEditedPresetIsSavedUnderItsIdAndADeletedOneIsGone()
        {
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            // The id from the create call wraps an equal local profile, so the update below is
            // sent under that id.
            var preset = new ActorProfilePreset(await StudioRuntimeUnity.CreateActorProfilePreset(Profile("Ada", 1.68f)), Profile("Ada", 1.68f));

            // The height is set first, then AutoScaleDimensions derives the other dimensions from
            // it, before the name is replaced.
            preset.PresetData.SetDimension(ActorProfileHelper.Dimension.Height, 1.80f);
            preset.AutoScaleDimensions();
            preset.UpdatePresetData(new ActorProfileData("Ada Lovelace", preset.PresetData.Color, preset.PresetData.Measurements));
            await StudioRuntimeUnity.UpdateActorProfilePreset(preset);

            var saved = Assert.Single(await StudioRuntimeUnity.ListActorProfilePresets());
            Assert.Equal("Ada Lovelace", saved.PresetData.Name);
            Assert.Equal(1.80f, saved.PresetData.GetTotalHeight(), 3);
            // The knee height was derived from 1.80; the test expects an auto-set value to come
            // back as the negative of DerivedFromHeight.
            Assert.Equal(ActorProfileHelper.DerivedFromHeight(ActorProfileHelper.Dimension.KneeHeight, 1.80f),
                saved.PresetData.GetDimensionValue(ActorProfileHelper.Dimension.KneeHeight, out bool isAutoset) * -1, 3);
            Assert.True(isAutoset);

            await StudioRuntimeUnity.DeleteActorProfilePreset(preset);
            Assert.Empty(await StudioRuntimeUnity.ListActorProfilePresets());
        }
    }
}
