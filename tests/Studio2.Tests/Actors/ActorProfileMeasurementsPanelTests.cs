/*
 * Checks the measurements section of the actor-profile panel: a manager fed by a required and an
 * optional instancer that both copy the same row template. After Initialize with an actor of
 * height 1.62, it lists every configurable dimension in the configured order, counts eight
 * optional rows and reports the required ones filled. It then passes on the value typed into the
 * shoulder width row.
 */
using System.Linq;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities.Components;
using Entities.Helper;
using Entities.Pipeline;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Actors
{
    [Collection("UnityPlayerLoop")]
    public class ActorProfileMeasurementsPanelTests
    {
        /// <summary>
        /// Shared with the panel tests; the instancer's prefabSource is set while its object is
        /// still inactive.
        /// </summary>
        internal static ActorProfileMeasurementsInstancer HostInstancer(string name, GameObject entryTemplate)
        {
            var go = UnityHost.NewInactive(name);
            var instancer = go.AddComponent<ActorProfileMeasurementsInstancer>();
            UnityHost.SetField(instancer, "prefabSource", entryTemplate);
            go.SetActive(true);
            return instancer;
        }

        [Fact]
        public void TheMeasurementsSectionListsRequiredAndOptionalMeasurementsOfTheActorAndReportsAnEditedOne()
        {
            var tooltips = UnityHost.NewInactive("TooltipImageManager");
            tooltips.AddComponent<TooltipImageManager>();
            tooltips.SetActive(true);

            var template = UnityHost.NewInactive("MeasurementInput");
            var textField = template.AddComponent<TMP_InputField>();
            var field = template.AddComponent<MeasurementInputField>();
            UnityHost.SetField(field, "_inputField", textField);
            UnityHost.SetField(template.AddComponent<ActorProfileMeasurementInput>(), "_inputField", field);
            template.SetActive(true); // the row prefab the instancers copy

            var managerObject = UnityHost.NewInactive("Measurements");
            var manager = managerObject.AddComponent<ActorProfileMeasurementsManager>();
            // Both instancers copy the same row template, so required and optional rows are built
            // alike.
            UnityHost.SetField(manager, "_requiredMeasurementsInstancer", HostInstancer("Required", template));
            UnityHost.SetField(manager, "_optionalMeasurementsInstancer", HostInstancer("Optional", template));
            managerObject.SetActive(true);

            var actor = EntityFactory.CreateEntityWithActorProfile().GetComponent<ActorProfileComponent>();
            actor.SetDimension(ActorProfileHelper.Dimension.Height, 1.62f);
            manager.Initialize(actor);
            ActorMeasurementValueChangedArgs edited = null;
            // Null arguments, sent when typing only asks for a re-check, leave the last real
            // change in place.
            manager.onMeasurementValueChange += (_, args) => edited = args ?? edited;

            var inputs = manager.GetAllMeasurementValues();
            Assert.Equal(8, manager.OptionalMeasurementsCount);
            // Required rows, then optional rows, come back in the order of the configured list, so
            // the first input is the height.
            Assert.Equal(ActorProfileHelper.s_UserConfigurableProfileDimensions.Select(m => m.Dimension), inputs.Select(i => i.value.Dimension));
            Assert.True(manager.RequiredFieldsFilled());
            Assert.False(manager.HasIncompleteFields());
            Assert.Equal(1.62f, inputs[0].CurrentMetersValue, 3);

            var shoulderWidthText = inputs.First(i => i.value.Dimension == ActorProfileHelper.Dimension.ShoulderWidth).GetComponent<TMP_InputField>();
            shoulderWidthText.OnSelect(null);
            // Selecting a row's text field makes the section report a selected field.
            Assert.True(manager.IsAnyFieldSelected());
            shoulderWidthText.text = "0.45";
            shoulderWidthText.OnDeselect(null);

            Assert.Equal(ActorProfileHelper.Dimension.ShoulderWidth, edited.Measurement.Dimension);
            Assert.Equal(0.45f, edited.NewValue, 3);
        }
    }
}
