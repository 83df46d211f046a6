/*
 * Drives the whole actor-profile floating panel inside ActorSceneHost, which signs in and opens a
 * scene. The panel is built by hand from a name field, colour swatches and a measurements section,
 * tied together through private fields. One test edits an existing actor or a preset and closes
 * without saving, expecting the old values back, then saves an edit and undoes it in one step. The
 * other adds a new actor and expects it in the scene and as a preset on the backend. Saves end
 * asynchronously, so the tests poll for their effect.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Tooltips;
using Entities.Components;
using Entities.Helper;
using Entities.Pipeline;
using Studio2.Scripts.Managers;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ActorProfilePanelTests
    {
        /// <summary>The actor-profile panel as the scene holds it: name field, colour swatches and the measurements section.</summary>
        private static ActorProfileFloatingPanel HostPanel(out TMP_InputField nameField, out ActorProfileColorStageManager colours, out ActorProfileMeasurementsManager measurements)
        {
            var tooltips = UnityHost.NewInactive("TooltipImageManager");
            tooltips.AddComponent<TooltipImageManager>();
            tooltips.SetActive(true);
            var nameTooltip = UnityHost.NewInactive("ActorNameTooltip");
            nameTooltip.AddComponent<ActorNameTooltipFloatingPanel>();
            nameTooltip.SetActive(true);

            var template = UnityHost.NewInactive("MeasurementInput");
            var textField = template.AddComponent<TMP_InputField>();
            var field = template.AddComponent<MeasurementInputField>();
            UnityHost.SetField(field, "_inputField", textField);
            UnityHost.SetField(template.AddComponent<ActorProfileMeasurementInput>(), "_inputField", field);
            template.SetActive(true);

            // The root stays inactive until every child and the panel's private fields are set,
            // and is switched on last.
            var root = UnityHost.NewInactive("ActorProfilePanel");
            var nameObject = UnityHost.NewInactive("Name", root.transform);
            nameField = nameObject.AddComponent<TMP_InputField>();
            var nameManager = nameObject.AddComponent<ActorNameManager>();
            UnityHost.SetField(nameManager, "_nameInputField", nameField);
            nameObject.SetActive(true);
            colours = root.AddComponent<ActorProfileColorStageManager>();
            var measurementsObject = UnityHost.NewInactive("Measurements", root.transform);
            measurements = measurementsObject.AddComponent<ActorProfileMeasurementsManager>();
            UnityHost.SetField(measurements, "_requiredMeasurementsInstancer", ActorProfileMeasurementsPanelTests.HostInstancer("Required", template));
            UnityHost.SetField(measurements, "_optionalMeasurementsInstancer", ActorProfileMeasurementsPanelTests.HostInstancer("Optional", template));
            measurementsObject.SetActive(true);
            var panel = root.AddComponent<ActorProfileFloatingPanel>();
            UnityHost.SetField(panel, "_actorNameManager", nameManager);
            UnityHost.SetField(panel, "_colorStageManager", colours);
            UnityHost.SetField(panel, "_measurementsManager", measurements);
            root.SetActive(true);
            return panel;
        }

        private static void Type(TMP_InputField field, string text)
        {
            field.OnSelect(null);
            field.text = text;
            field.OnDeselect(null);
        }

        /// <summary>
        /// Polls every 10 ms and fails the test if the condition is not met within 10 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the panel's save did not end");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Starts the host, then puts its dummy tracker and a presets manager built on that tracker
        /// into the runtime's static properties.
        /// </summary>
        private static async Task<ActorSceneHost> StartHost()
        {
            var host = new ActorSceneHost();
            await host.Start();
            // the usage tracking's start (StartUsageTracking needs the machine's description)
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.mixPanelTrackingManager)).SetValue(null, host.Tracking);
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.actorProfilePresetsManager))
                .SetValue(null, new ActorProfilePresetsManager(host.Tracking));
            return host;
        }

        [Fact]
        public async Task F1_EditingAnActorsOrAPresetsHeightInThePanelThenClosingWithoutSavingRestoresIt_AndASavedEditIsUndone()
        {
            // await using disposes the host at the end of the test, closing the opened scene and
            // the backend fixture.
            await using var host = await StartHost();
            var panel = HostPanel(out var nameField, out _, out var measurements);
            var scene = host.OpenScene("F1-edit");
            var actorEntity = EntityFactory.CreateEntityWithActorProfile();
            actorEntity.name = "Bob";
            await scene.CreateSceneElement(actorEntity);
            var actor = actorEntity.GetComponent<ActorProfileComponent>();

            panel.OpenActorEdit(actorEntity);
            Assert.Equal("Edit Actor profile", panel.PanelTitle);
            var height = measurements.GetAllMeasurementValues().First(i => i.value.Dimension == ActorProfileHelper.Dimension.Height);
            Type(height.GetComponent<TMP_InputField>(), "1.9");
            // The typed height reaches the actor at once, before any save.
            Assert.Equal(1.9f, actor.GetDimensionValue(ActorProfileHelper.Dimension.Height, out _), 3);

            panel.CloseFloatingPanel();
            // Closing without saving puts the height back to its default, keeps the name and ends
            // the profile edit mode.
            Assert.Equal(ActorProfileHelper.DefaultHeight, actor.GetDimensionValue(ActorProfileHelper.Dimension.Height, out _), 3);
            Assert.Equal("Bob", actorEntity.name);
            Assert.False(actor.IsEditProfileMode);

            panel.OpenActorEdit(actorEntity);                 // a saved edit is undone as a whole
            Type(nameField, "Rob");
            Type(measurements.GetAllMeasurementValues().First(i => i.value.Dimension == ActorProfileHelper.Dimension.Height).GetComponent<TMP_InputField>(), "1.9");
            panel.SaveActorProfile();
            // The save ends asynchronously; the panel hiding marks its end.
            WaitFor(() => !panel.IsVisible);
            Assert.Equal("Rob", actorEntity.name);
            // One undo step reverts both the name and the height.
            Assert.True(scene.Undo());
            Assert.Equal("Bob", actorEntity.name);
            Assert.Equal(ActorProfileHelper.DefaultHeight, actor.GetDimensionValue(ActorProfileHelper.Dimension.Height, out _), 3);

            // a preset's edit, closed without saving, leaves the preset as it was
            await StudioRuntimeUnity.actorProfilePresetsManager.CreateActorProfilePreset(new ActorProfileData("Tall", actor.color, null));
            // Given null measurements, the preset's total height is the default, as the last check
            // expects.
            var preset = StudioRuntimeUnity.actorProfilePresetsManager.actorProfilePresets.First();
            panel.OpenPresetEdit(preset);
            height = measurements.GetAllMeasurementValues().First(i => i.value.Dimension == ActorProfileHelper.Dimension.Height);
            Type(height.GetComponent<TMP_InputField>(), "1.95");
            panel.CloseFloatingPanel();
            // The typed 1.95 did not reach the preset once the panel was closed.
            Assert.Equal(ActorProfileHelper.DefaultHeight, preset.PresetData.GetTotalHeight(), 3);
            // Destroyed so the panel's objects don't stay in the scene for the next test.
            Object.DestroyImmediate(panel.gameObject);
        }

        [Fact]
        public async Task F1_AddNewActorWithNameColourAndHeightThenSaveAddsTheActorToTheScene()
        {
            await using var host = await StartHost();
            var panel = HostPanel(out var nameField, out var colours, out var measurements);
            var scene = host.OpenScene("F1");

            // Opens the panel empty for a new actor; saving stays disabled until a valid name is
            // typed.
            panel.AddNewActor();
            Assert.True(panel.IsVisible);
            Assert.Equal("Add new Actor", panel.PanelTitle);
            Assert.Equal("Enter a valid Actor name", panel.SaveDisabledReasonText);
            Type(nameField, "Ada");
            // Picks the swatch at index 2; its colour is compared with the actor's below through
            // CurrentColor.
            colours.SelectColor(2);
            var height = measurements.GetAllMeasurementValues().First(i => i.value.Dimension == ActorProfileHelper.Dimension.Height);
            Type(height.GetComponent<TMP_InputField>(), "1.68");
            // A name and a height are enough to enable saving.
            Assert.True(panel.SaveButtonEnabled);

            panel.SaveActorProfile();
            // The new actor appears among the scene's root entities only once the asynchronous
            // save ends.
            WaitFor(() => scene.world.RootEntities.Any(e => e.name == "Ada"));
            var actor = scene.world.RootEntities.First(e => e.name == "Ada").GetComponent<ActorProfileComponent>();
            Assert.Equal(1.68f, actor.GetDimensionValue(ActorProfileHelper.Dimension.Height, out _), 3);
            // The panel's current colour, converted to the entity colour type, is what the actor
            // holds.
            Assert.Equal(EntityHelper.ConvertToEntity(panel.CurrentColor), actor.color);
            Assert.False(panel.IsVisible);
            var preset = Assert.Single(await StudioRuntimeUnity.ListActorProfilePresets()); // and a new preset on the backend
            Assert.Equal("Ada", preset.PresetData.Name);
            Assert.Equal(1.68f, preset.PresetData.GetTotalHeight(), 3);
            Object.DestroyImmediate(panel.gameObject);
        }
    }
}
