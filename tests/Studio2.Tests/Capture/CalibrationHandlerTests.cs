/*
 * Runs the calibration flow through the scene UI. A request fired through StudioUIManager is
 * picked up by a CalibrationHandler and shown with the calibration overlay while frames advance.
 * It either calibrates the requested actors or, for an actor with nothing paired, ends in an error
 * popup that gives the reason. AddActor and RunFramesUntil are shared with the command API tests,
 * which use them to place a paired actor and to pump frames until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Pipeline;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Tests.Actors;
using Studio2.Tests.Entities;
using Studio2.Tests.UI;
using StudioRuntimes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Capture
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class CalibrationHandlerTests
    {
        /// <summary>
        /// Adds an actor to the scene world. Given a suit serial, it also creates a suit entity and
        /// a body-capture live action, pairs the actor's Newton with them through the bundled
        /// pairing command, and pushes one frame.
        /// </summary>
        internal static NewtonComponent AddActor(IStudioScene scene, string suitSerial)
        {
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            UnityPlayerLoop.RunFrame(0.02f);                  // the outliner mirrors the new actor
            var newton = actor.GetComponent<NewtonComponent>();
            // With a null serial the actor is returned unpaired, which is the case the refusal
            // path needs.
            if (suitSerial == null)
                return newton;
            var suitEntity = new Entity("Suit " + suitSerial);
            var suitComponent = suitEntity.AddComponent(new SmartsuitProComponent(suitSerial));
            scene.world.AddEntity(suitEntity);
            var suit = new BodyCaptureLiveAction("Suit " + suitSerial, suitSerial, suitEntity);
            scene.world.animation.sceneLiveActions.Add(suit);
            UnityPlayerLoop.RunFrame(0.02f);
            scene.NewtonPairingBundledCommands(new List<ICommand> { new PairNewtonWithBodyCaptureCommand(scene.world, newton, suitComponent) }, newton);
            // One pushed frame makes the suit live; without it CalibrateActor throws, as
            // CalibrationRulesTests shows.
            suit.PushFrame(EntityTestWorlds.Frame(0.0, 0.9f));
            return newton;
        }

        /// <summary>
        /// Advances the frame loop in 20 ms steps, sleeping 10 ms between them, until done holds,
        /// and fails after 10 seconds.
        /// </summary>
        internal static void RunFramesUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the calibration flow did not end");
                UnityPlayerLoop.RunFrame(0.02f);
                Thread.Sleep(10);
            }
        }

        [Fact]
        public async Task E1_the_actors_calibrate_pose_calibrates_it_and_an_actor_without_a_suit_is_refused_with_its_reason()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            // A zero countdown lets calibration proceed without counting down first.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.calibrationCountdown.Value = 0;
            // The three panels are added to an inactive object and then activated together.
            var popups = UnityHost.NewInactive("Popups");
            popups.AddComponent<UserRatingPanel>();
            var errors = popups.AddComponent<ErrorPopupPanel>();
            var overlay = popups.AddComponent<CalibrationOverlayPanel>();
            popups.SetActive(true);
            var handlerObject = UnityHost.NewInactive("Calibration");
            handlerObject.AddComponent<CalibrationHandler>();
            handlerObject.SetActive(true);
            var scene = host.OpenScene("E1");
            var ada = AddActor(scene, "SP-A");
            var bo = AddActor(scene, "SP-B");
            // The third actor gets no suit and is used for the refusal case below.
            var cy = AddActor(scene, null);

            // the actor menu's Calibrate > Pose, for two actors at once
            StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(new List<NewtonComponent> { ada, bo }));
            // The overlay and the in-progress flag are already set when the request fires, before
            // any frame runs.
            Assert.True(overlay.IsVisible);
            Assert.True(StudioUIManager.uiContextManager.isCalibrationInProgress.Value);
            // The overlay closing marks the end of the flow; by then both actors must be
            // calibrated, out of calibration state, and the in-progress flag cleared.
            RunFramesUntil(() => !overlay.IsVisible);
            Assert.True(ada.isCalibrated && bo.isCalibrated);
            Assert.False(ada.isInCalibrationState);
            Assert.False(StudioUIManager.uiContextManager.isCalibrationInProgress.Value);

            // An unpaired actor is refused: an error popup gives the reason, and the actor stays
            // uncalibrated with no calibration in progress.
            StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(cy));
            RunFramesUntil(() => errors.IsVisible);
            Assert.Equal("Actor calibration not allowed", errors.ErrorTitle);
            Assert.Contains("has no suit or gloves paired", errors.ErrorDescription);
            Assert.False(cy.isCalibrated);
            Assert.False(StudioUIManager.uiContextManager.isCalibrationInProgress.Value);
            // Destroys the handler and popups so they do not linger into later tests in the same
            // process.
            Object.DestroyImmediate(handlerObject);
            Object.DestroyImmediate(popups);
        }
    }
}
