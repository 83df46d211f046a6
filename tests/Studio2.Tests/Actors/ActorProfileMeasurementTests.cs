/*
 * Checks the height row of the actor-profile panel, wired as the scene wires it. Text is typed by
 * selecting the field, setting its text and deselecting it, and each non-null change the row
 * reports is collected in _changes. The tests cover typing a new height, reverting it from a saved
 * profile, clamping to the maximum and falling back to the default when the field is emptied.
 */
using System.Collections.Generic;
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
    public class ActorProfileMeasurementTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this list starts empty in each.
        /// </summary>
        private readonly List<ActorMeasurementValueChangedArgs> _changes = new List<ActorMeasurementValueChangedArgs>();

        /// <summary>The height row of the actor-profile panel as the scene holds it: the entry, its measurement field and the text field.</summary>
        private ActorProfileMeasurementInput HostHeightInput(out TMP_InputField textField)
        {
            var tooltips = UnityHost.NewInactive("TooltipImageManager");
            tooltips.AddComponent<TooltipImageManager>();
            tooltips.SetActive(true);

            var row = UnityHost.NewInactive("HeightInput");
            // The chain runs text field, then MeasurementInputField reading it, then the row
            // reading that field, each linked through a private field set before the row is
            // switched on.
            textField = row.AddComponent<TMP_InputField>();
            var field = row.AddComponent<MeasurementInputField>();
            UnityHost.SetField(field, "_inputField", textField);
            var input = row.AddComponent<ActorProfileMeasurementInput>();
            UnityHost.SetField(input, "_inputField", field);
            row.SetActive(true);

            // Index 0 of the configurable dimensions is the height, as the name "Height*" checked
            // below shows.
            input.InitializeData(ActorProfileHelper.s_UserConfigurableProfileDimensions[0]);
            input.onMeasurementValueChanged += (_, args) =>
            {
                if (args != null)
                {
                    _changes.Add(args); // typing only asks the panel to re-check its fields (null)
                }
            };
            return input;
        }

        private static void Type(TMP_InputField textField, string text)
        {
            textField.OnSelect(null);
            textField.text = text;
            textField.OnDeselect(null);
        }

        [Fact]
        public void EditingAnActorsHeightThenCancellingRestoresIt()
        {
            // A fresh actor starts at a height of 1.75, which the field shows with two decimals.
            var actor = EntityFactory.CreateEntityWithActorProfile().GetComponent<ActorProfileComponent>();
            var input = HostHeightInput(out var textField);
            // Snapshot taken before the edit; reapplying it at the end plays the part of a cancel.
            var initialProfile = new ActorProfileData(actor);
            input.Initialize(actor);
            Assert.Equal("Height*", input.MeasurementName);
            Assert.Equal("1.75", textField.text);

            Type(textField, "1.9");
            var change = Assert.Single(_changes);
            Assert.Equal(ActorProfileHelper.Dimension.Height, change.Measurement.Dimension);
            Assert.Equal(1.9f, change.NewValue, 3);
            // The row only reports the change; the test writes it to the actor itself, then
            // UpdateValues reads it back into the text.
            actor.SetDimension(change.Measurement.Dimension, change.NewValue);
            input.UpdateValues();
            Assert.Equal("1.90", textField.text);
            // The hip height was not typed, so it is set from the new height and comes back as the
            // negative of DerivedFromHeight.
            Assert.Equal(-ActorProfileHelper.DerivedFromHeight(ActorProfileHelper.Dimension.HipHeight, 1.9f),
                actor.GetDimensionValue(ActorProfileHelper.Dimension.HipHeight, out bool isAutoset), 3);
            Assert.True(isAutoset);

            actor.SetFromActorProfileData(initialProfile);
            input.UpdateValues();
            Assert.Equal(1.75f, actor.GetDimensionValue(ActorProfileHelper.Dimension.Height, out _), 3);
            Assert.Equal("1.75", textField.text);
        }

        [Fact]
        public void AHeightBeyondTheLimitsIsKeptWithinThemAndAnEmptiedFieldFallsBackToTheDefault()
        {
            var actor = EntityFactory.CreateEntityWithActorProfile().GetComponent<ActorProfileComponent>();
            var input = HostHeightInput(out var textField);
            input.Initialize(actor);

            textField.OnSelect(null);
            textField.text = "3.5";
            // While still selected, the out-of-range text counts as incomplete; after deselecting,
            // the reported value is clamped to MaximumHeight and shown as 2.30.
            Assert.True(input.IsIncomplete());
            textField.OnDeselect(null);
            Assert.Equal(ActorProfileHelper.MaximumHeight, _changes[^1].NewValue, 3);
            Assert.Equal("2.30", textField.text);

            _changes.Clear();
            Type(textField, "");
            Assert.True(input.IsEmpty());
            Assert.Equal(ActorProfileHelper.DefaultHeight, _changes[^1].NewValue, 3);
        }
    }
}
