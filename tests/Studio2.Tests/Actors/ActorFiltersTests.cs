/*
 * Drives the actor filters, face-capture and Coil Pro option views of the details panel as a user
 * would, through their toggles, typed fields and outliner rows, and checks that the scene, the
 * recorded clip and the views follow, undo and redo included. Each view is built on an inactive
 * GameObject, has its private fields wired with UnityHost.SetField, and is only then activated.
 * Scene changes reach the outliner over frames, so RunFramesUntil waits for a row before it is
 * clicked, and clicks run inside UnityHost.InFrame. Every test destroys the view objects it made
 * at its end, before the host is disposed.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using DeviceLibrary;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using EntityTypes;
using EntityTypes.Enums;
using Studio2.Tests.Export;
using Studio2.Tests.SceneView;
using Studio2.Tests.UI;
using StudioRuntimes;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    /// <summary>
    /// xUnit runs the test classes of one collection one after another, never in parallel, so these
    /// tests never overlap with the others placed in that collection.
    /// </summary>
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ActorFiltersTests
    {
        /// <summary>A measurement field as the details panel holds it: a text field the user types metres into.</summary>
        private static MeasurementInputField HostMeasurementField(GameObject owner)
        {
            var field = owner.AddComponent<MeasurementInputField>();
            // The text field goes on the owner itself, not on a child, which is why the tests
            // later reach it with GetComponent<TMP_InputField>() on the view's object; each object
            // here holds one text field, so that lookup cannot pick another.
            UnityHost.SetField(field, "_inputField", owner.AddComponent<TMP_InputField>());
            return field;
        }

        /// <summary>The actor filters section of the details panel, with its face-capture entry and step-height field.</summary>
        private static ActorFiltersSettingsView HostFiltersView(out FaceCaptureEntry faceCapture)
        {
            var viewObject = UnityHost.NewInactive("ActorFilters");
            var stepHeight = HostMeasurementField(viewObject);
            var view = viewObject.AddComponent<ActorFiltersSettingsView>();
            faceCapture = viewObject.AddComponent<FaceCaptureEntry>();
            UnityHost.SetField(view, "_faceCaptureEntry", faceCapture);
            UnityHost.SetField(view, "_elevationTrackingStepHeightInputField", stepHeight);
            // Activation comes last, so the components start up with their fields already set; the
            // face-capture entry is handed out for the tests that drive it.
            viewObject.SetActive(true);
            return view;
        }

        /// <summary>
        /// Records a take of the actor's inputs and, as the user does in the outliner, opens it in the clip view (double-click
        /// on its row) and selects the actor's row; the actor's clip of it.
        /// </summary>
        private static async Task<IActorClip> RecordAndSelect(SceneOutlinerHost host, IStudioScene scene, params BaseLiveAction[] inputs)
        {
            var clip = await RecordedTakes.Record(scene, "Walk", 0.5, inputs);
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Clip, "Walk") != null);   // the outliner mirrors the new clip
            // The double-click opens the take in the clip view first, so the actor row selected
            // next is the actor within that clip; the second test selects the same row before
            // recording, which gives the live view instead.
            UnityHost.InFrame(() => host.Row(SceneElementType.Clip, "Walk").DoubleClick());
            UnityHost.InFrame(() => host.Row(SceneElementType.Actor, "Actor").Select());
            // The take's first clip is read as the actor's; each test records one actor, and the
            // cast throws InvalidCastException if that clip is not an IActorClip.
            return (IActorClip)clip.GetClips()[0];
        }

        /// <summary>
        /// Stands in for a user clicking into the field, typing and leaving it; the null arguments
        /// take the place of the pointer events those calls receive.
        /// </summary>
        private static void Type(TMP_InputField field, string text)
        {
            field.OnSelect(null);
            field.text = text;
            field.OnDeselect(null);
        }

        [Fact]
        public async Task F3_SelectingTheActorsRowInAClipFillsTheFilters_TurningLocomotionOnSetsItInTheClipAndAsksForAPostProcess_FilterTogglesStepHeightAndTheirUndoShowAtOnce()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var view = HostFiltersView(out _);
            var scene = host.Runtime.OpenScene("F3-locomotion");
            var suit = RecordedTakes.AddActorWithSuit(scene, out _, InputDevices.Smartsuit_Pro_II);
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Actor, "Actor") != null);
            var clip = await RecordAndSelect(host, scene, suit);
            Assert.True(view.IsLocomotionFilterAvailable);    // the selection filled the section
            Assert.False(view.IsLocomotionFilterEnabled);
            // Nothing waits for a post-process yet, so the pending change asserted after the
            // toggle comes from turning locomotion on.
            Assert.False(scene.postProcessController.HasPendingChanges);

            view.ToggleLocomotionFilter();

            Assert.True(clip.GetLocomotionData().IsLocomotionEnabled);
            Assert.True(view.IsLocomotionFilterEnabled && view.IsKneePopFilterAvailable && view.IsElevationTrackingAvailable);
            Assert.True(scene.postProcessController.HasPendingChanges);
            scene.postProcessController.CurrentTimeChanged(TimeLong.zero, false);  // paused: the clip is processed
            Assert.False(scene.postProcessController.HasPendingChanges);

            view.ToggleLocomotionElevationTracking();         // a Smartsuit Pro II's take: its step height is typed in
            var stepHeight = view.GetComponent<TMP_InputField>();
            Type(stepHeight, "0.3");
            view.ToggleKneePopFilter();                       // a filter toggle shows at once, and so does its undo
            view.ToggleToeBendFilter();
            Assert.True(view.IsKneePopFilterEnabled && view.IsToeBendFilterEnabled);
            // Five changes are on the undo stack, newest last: locomotion, elevation tracking, the
            // 0.3 step height, knee pop, toe bend; each Undo takes back the newest and returns
            // true, so five calls bring the section back to where it was before the first toggle.
            Assert.True(scene.Undo());
            Assert.False(view.IsToeBendFilterEnabled);
            Assert.True(scene.Undo() && scene.Undo());        // knee pop, then the step height (Ctrl+Z twice)
            // 0.05 is the text the field showed before 0.3 was typed, so undoing the step height
            // also puts the field's text back.
            Assert.Equal("0.05", stepHeight.text);
            Assert.True(scene.Undo() && scene.Undo());        // elevation tracking, then locomotion
            Assert.False(view.IsLocomotionFilterEnabled || view.IsKneePopFilterAvailable);
            Object.DestroyImmediate(view.gameObject);
        }

        [Fact]
        public async Task F3_TheLiveViewGivesTheActorsHandsSmoothingAndFaceModifiers_AFaceCaptureMultiplierSliderChangesTheClipsFaceConfigurationOnceFinalised_AndResetPutsTheDefaultsBack()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var view = HostFiltersView(out var faceCapture);
            var scene = host.Runtime.OpenScene("F3-face");
            var suit = RecordedTakes.AddActorWithSuit(scene, out var actor);
            var phone = new Entity("Face phone");
            phone.AddComponent(new FaceCaptureComponent("FC-1"));
            scene.world.AddEntity(phone);
            // The live action names the same device id, FC-1, as the phone's FaceCaptureComponent
            // and takes the phone entity itself.
            var face = new FaceCaptureLiveAction("Face", "FC-1", phone);
            scene.world.animation.sceneLiveActions.Add(face);
            var gloveEntity = new Entity("Glove");
            scene.world.AddEntity(gloveEntity);
            var glove = gloveEntity.AddComponent(new SmartglovesComponent("SG-1", false)).CreateLiveAction();
            scene.world.animation.sceneLiveActions.Add(glove);
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Actor, "Actor") != null);
            var newton = actor.GetComponent<NewtonComponent>();
            // Pairs the actor's NewtonComponent with the face action and the left-glove action, so
            // the live view selected next has face and hand input to show filters for.
            scene.world.SetPairing(newton, LayerRole.FaceCapture, face);
            scene.world.SetPairing(newton, LayerRole.GloveL, glove);
            UnityHost.InFrame(() => host.Row(SceneElementType.Actor, "Actor").Select());   // the live view: the actor's live input gives the filters
            Assert.True(faceCapture.ShowFaceCaptureModifiers);
            Assert.True(view.IsHandsSmoothingFilterAvailable);
            var smoothing = view.IsHandsSmoothingFilterEnabled;
            view.ToggleHandsSmoothingFilter();
            Assert.NotEqual(smoothing, view.IsHandsSmoothingFilterEnabled);
            // The second toggle puts hands smoothing back as it was, so the recording that follows
            // starts from the untouched setting.
            view.ToggleHandsSmoothingFilter();

            // Recorded from the suit and the face only; the glove is left out, and the face layer
            // read below comes from this take.
            var clip = await RecordAndSelect(host, scene, suit, face);
            Assert.True(faceCapture.ShowFaceCaptureModifiers);
            Assert.True(faceCapture.FaceApplyCorrections);
            // The configuration object is read once, before the slider moves; the asserts below
            // read it again, so they pass only if the slider and the reset change this same
            // object.
            var configuration = clip.GetFaceLayer().action.GetFirstConstraintByType<FaceCaptureConstraint>().Configuration;
            var defaultJaw = FaceCorrectionConfiguration.DEFAULT.JawMult;

            faceCapture.SetJawClicked(true);                  // the user drags the jaw slider and lets go
            faceCapture.SetJawModifier(defaultJaw + 0.5f);
            faceCapture.SetJawClicked(false);
            faceCapture.FinalizeJawModifier();

            // xUnit's precision 3 compares both floats rounded to three decimals, so tiny float
            // differences in JawMult do not fail the test.
            Assert.Equal(defaultJaw + 0.5f, configuration.JawMult, 3);
            Assert.True(faceCapture.ShowExpressionsResetButton);
            faceCapture.ResetModifierValues();
            Assert.Equal(defaultJaw, configuration.JawMult, 3);
            Assert.False(faceCapture.ShowExpressionsResetButton);
            Object.DestroyImmediate(view.gameObject);
        }

        [Fact]
        public async Task F3_ACoilProsCustomHeightFieldChangesTheCoilEntitysHeight_HeightAndInvertedShowTheirUndoAndRedoAtOnce()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var viewObject = UnityHost.NewInactive("CoilProOptions");
            var heightField = HostMeasurementField(viewObject);
            var view = viewObject.AddComponent<CoilProOptionsView>();
            UnityHost.SetField(view, "_coilHeightInputField", heightField);
            viewObject.SetActive(true);
            var scene = host.Runtime.OpenScene("F3-coil");
            var coil = new Entity("Coil Pro");
            var coilPro = coil.AddComponent(new CoilProComponent("CP-1"));
            coil.AddComponent(new AnimatableComponent());     // as a connected coil's entity is made
            scene.world.AddEntity(coil);
            scene.world.animation.sceneLiveActions.Add(coilPro.CreateLiveAction());
            // Waits until the outliner's Coil Pro section lists exactly the one coil just added,
            // so Single() below cannot throw.
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.CoilPro].Entries.Count == 1);
            UnityHost.InFrame(() => host.Sections[SceneElementType.CoilPro].Entries.Single().Select());
            Assert.True(view.HasContent);                     // the selection filled the section
            Assert.False(view.ShowCustomHeightInputField);

            view.ToggleUsesCustomHeight();
            Assert.True(view.ShowCustomHeightInputField);
            var heightText = viewObject.GetComponent<TMP_InputField>();
            UnityHost.InFrame(() => Type(heightText, "2.5"));

            Assert.True(coilPro.UseCustomHeight);
            Assert.Equal(2.5f, coilPro.GetHeightFromFloor(), 3);
            UnityHost.InFrame(view.ToggleIsInverted);
            Assert.True(coilPro.IsUpsideDown() && view.IsInverted);
            SceneOutlinerHost.PressCtrl(KeyCode.Z);       // Ctrl+Z twice: inverted, then the height
            SceneOutlinerHost.PressCtrl(KeyCode.Z);
            Assert.False(coilPro.IsUpsideDown() || view.IsInverted);
            // 1.00 is the height shown before the custom height was set, written with two
            // decimals, just as 2.5 shows as 2.50 after the redo.
            Assert.Equal("1.00", heightText.text);
            SceneOutlinerHost.PressCtrl(KeyCode.Y);       // Ctrl+Y twice
            SceneOutlinerHost.PressCtrl(KeyCode.Y);
            Assert.True(view.IsInverted);
            Assert.Equal("2.50", heightText.text);
            foreach (var height in new[] { "3.2", "2.2" })   // each new height's undo goes back to the height shown before it
            {
                // Worked through: 3.2 typed and undone shows 2.50; the second pass starts from
                // 2.50 again, so 2.2 undone also shows 2.50.
                UnityHost.InFrame(() => Type(heightText, height));
                SceneOutlinerHost.PressCtrl(KeyCode.Z);
                Assert.Equal("2.50", heightText.text);
            }
            Object.DestroyImmediate(viewObject);
        }

        [Fact]
        public async Task F3_ElevationTrackingOnTheFreePlanOpensTheSmartsuitPro2Paywall()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            host.OpenScene("F3");

            // The paywall panel exists and is active before the view is built, so the toggle below
            // has a panel to open.
            var paywallObject = UnityHost.NewInactive("SmartsuitPro2RequiredFloatingPanel");
            var paywall = paywallObject.AddComponent<SmartsuitPro2RequiredFloatingPanel>();
            paywallObject.SetActive(true);

            var view = HostFiltersView(out _);

            Assert.False(paywall.IsVisible);
            // Nothing is selected here, yet the toggle opens the paywall and leaves elevation
            // tracking off.
            view.ToggleLocomotionElevationTracking();
            Assert.True(paywall.IsVisible);
            Assert.False(view.IsElevationTrackingEnabled);

            paywall.CloseFloatingPanel();
            Object.DestroyImmediate(view.gameObject);
            Object.DestroyImmediate(paywallObject);
        }
    }
}
