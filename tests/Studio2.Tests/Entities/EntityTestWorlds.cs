/*
 * Builds small worlds and frames for the entity tests. CreateWorldWithActor gives an Actor with a
 * Hips bone holding a Head bone, and a Suit entity whose body-capture live action is paired to the
 * actor and listed in the world's scene live actions. CreateSceneWithActorAndSuit wraps a world in
 * a StudioScene with a profiled actor and a suit component whose live action is listed but not
 * paired. Frame builds a live frame that poses only the Hips bone.
 */
using System.Numerics;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Persistence;
using Entities.Pipeline;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;

namespace Studio2.Tests.Entities
{
    /// <summary>Small worlds for the entity tests: an actor with two bones and a suit paired to it.</summary>
    internal static class EntityTestWorlds
    {
        public static World CreateWorldWithActor(out Entity actor, out BodyCaptureLiveAction suit)
        {
            var world = new World("Test world");
            actor = new Entity("Actor");
            actor.AddComponent(new AnimatableComponent());
            actor.AddChild(new Entity("Hips"));
            // children[0] is the Hips entity added just above, so Head is nested under Hips.
            actor.children[0].AddChild(new Entity("Head"));
            world.AddEntity(actor);

            var suitEntity = new Entity("Suit");
            world.AddEntity(suitEntity);
            // The pairing is set directly on the live action, not through a scene command.
            suit = new BodyCaptureLiveAction("Suit", "SP-1", suitEntity) { pairedTarget = actor };
            world.animation.sceneLiveActions.Add(suit);
            return world;
        }

        /// <summary>A scene with an actor (with its profile) and a suit entity <paramref name="deviceId"/> whose live action is in the scene, not paired.</summary>
        public static StudioScene CreateSceneWithActorAndSuit(string deviceId, out Entity actor, out SmartsuitProComponent suitComponent, out BodyCaptureLiveAction suit)
        {
            var world = new World("Scene");
            var scene = new StudioScene(new SceneId("s"), new ProjectId("p"), world);
            actor = EntityFactory.CreateEntityWithActorProfile();
            world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            // AddComponent returns the added component, which is handed back to the caller so
            // tests can pair against it.
            suitComponent = suitEntity.AddComponent(new SmartsuitProComponent(deviceId));
            world.AddEntity(suitEntity);
            suit = new BodyCaptureLiveAction("Suit", deviceId, suitEntity);
            world.animation.sceneLiveActions.Add(suit);
            return scene;
        }

        /// <summary>
        /// seconds becomes the frame's timestamp; recording tests rely on these timestamps to place
        /// keys.
        /// </summary>
        public static LiveInputFrame Frame(double seconds, float hipsHeight)
        {
            var frame = new LiveInputFrame(new TimeLong(seconds));
            // hipsHeight feeds both the Y position and the yaw angle in radians, so Frame(10.5,
            // 1.2f) puts the hips at (0, 1.2, 0) turned 1.2 radians.
            frame.bones["Hips"] = new BonePose(new Vector3(0, hipsHeight, 0), Quaternion.CreateFromYawPitchRoll(hipsHeight, 0, 0));
            return frame;
        }
    }
}
