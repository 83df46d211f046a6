/*
 * Checks the rules that StudioRuntimeUnity.CalibrateActor keeps for a paired actor. It throws
 * InvalidOperationException while the suit has pushed no frame, and succeeds once a frame is live
 * and the actor is held in calibration state. The actor stays calibrated after the state is
 * released, and the call throws again when it is made with a scene that does not hold the actor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Persistence;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using EntityTypes.Animation;
using EntityTypes.CommandApiTypes;
using GarmeDor.models.ValueObjects;
using Studio2.Tests.Entities;
using StudioRuntimes;
using Xunit;

namespace Studio2.Tests.Capture
{
    public class CalibrationRulesTests
    {
        [Fact]
        public async Task An_actor_calibrates_only_once_its_suit_is_live_and_leaving_the_calibration_pose_keeps_it_calibrated()
        {
            var scene = EntityTestWorlds.CreateSceneWithActorAndSuit("SP-9", out var actor, out var suitComponent, out var suit);
            var world = scene.world;
            var newton = actor.GetComponent<NewtonComponent>();
            // Pairing alone does not make the suit live, so the first call below is refused.
            scene.NewtonPairingBundledCommands(new List<ICommand> { new PairNewtonWithBodyCaptureCommand(world, newton, suitComponent) }, newton);
            var input = new CommandAPICalibrationInput { useCustomPose = true };

            await Assert.ThrowsAsync<InvalidOperationException>(() => StudioRuntimeUnity.CalibrateActor(scene, newton, input));
            // The refused call must leave the actor uncalibrated.
            Assert.False(newton.isCalibrated);

            suit.PushFrame(EntityTestWorlds.Frame(0.0, 0.9f));
            newton.SetCalibrationState(true, input);                           // the flow holds the actor in its pose
            await StudioRuntimeUnity.CalibrateActor(scene, newton, input);
            newton.SetCalibrationState(false, BalancedNewtonPose.Standing);    // and lets it go at the end

            Assert.True(newton.isCalibrated);
            Assert.False(newton.NeedsCalibration());
            Assert.False(newton.isInCalibrationState);

            var otherScene = new StudioScene(new SceneId("other"), new ProjectId("p"), new World("Other"));
            // The actor belongs to the first scene's world, so calibrating it through another
            // scene is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => StudioRuntimeUnity.CalibrateActor(otherScene, newton, input));
        }
    }
}
