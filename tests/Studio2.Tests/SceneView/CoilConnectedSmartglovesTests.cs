/*
 * Builds a world with one Coil Pro, an actor with a Newton component, and two Smartgloves assigned
 * to that coil, each backed by a live action. It pairs only the left glove with the actor. It then
 * checks which gloves GetCoilConnectedSmartgloves returns for four combinations of actor and
 * boolean flags, in the order the gloves were added.
 */
using System;
using System.IO;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio2.Tests.SceneView
{
    public class CoilConnectedSmartglovesTests
    {
        [Fact]
        public void CoilDiagnostics_ListTheActorsGloves_OrEveryGloveInTheCoilField_OrOnlyThePairedOnes()
        {
            var manager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-coilgloves-" + Guid.NewGuid()));
            var world = manager.OpenScene(new SceneId("scene-" + Guid.NewGuid()), new ProjectId("project-c"), "Coil").world;
            var coilEntity = new Entity("Coil Pro");
            var coil = new CoilProComponent("CP-1");
            coilEntity.AddComponent(coil);
            world.AddEntity(coilEntity);
            var actorEntity = new Entity("Actor");
            var actor = new NewtonComponent();
            actorEntity.AddComponent(actor);
            world.AddEntity(actorEntity);

            // Each glove gets both the coil assignment and a live action in the scene's list. Its
            // id is passed as both of the action's first two arguments, which is why
            // GetLiveActionByDeviceID("SG-L") below finds it.
            SmartglovesComponent AddGlove(string id, bool isRight)
            {
                var entity = new Entity(id);
                var glove = new SmartglovesComponent(id, isRight);
                entity.AddComponent(glove);
                world.AddEntity(entity);
                glove.AssignCoilPro(coil);
                var action = new SmartgloveLiveAction(id, id, entity, isRight);
                world.animation.sceneLiveActions.Add(action);
                return glove;
            }

            var paired = AddGlove("SG-L", false);
            var unpaired = AddGlove("SG-R", true);
            world.SetPairing(actor, LayerRole.GloveL, world.GetLiveActionByDeviceID("SG-L"));

            // With the actor and every flag false, only the glove paired with that actor is
            // returned.
            Assert.Equal(new[] { paired }, world.GetCoilConnectedSmartgloves(actor, false, false, false, false));
            // With no actor and the last flag true, both coil gloves come back: paired, then
            // unpaired.
            Assert.Equal(new[] { paired, unpaired }, world.GetCoilConnectedSmartgloves(null, false, false, false, true));
            // Also setting the second flag drops the unpaired right glove.
            Assert.Equal(new[] { paired }, world.GetCoilConnectedSmartgloves(null, false, true, false, true));
            // Setting the first flag with the actor leaves nothing.
            Assert.Empty(world.GetCoilConnectedSmartgloves(actor, true, false, false, false));
        }
    }
}
