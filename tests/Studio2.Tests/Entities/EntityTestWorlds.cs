using System.Numerics;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.LiveInputFrames;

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
            actor.children[0].AddChild(new Entity("Head"));
            world.AddEntity(actor);

            var suitEntity = new Entity("Suit");
            world.AddEntity(suitEntity);
            suit = new BodyCaptureLiveAction("Suit", "SP-1", suitEntity) { pairedTarget = actor };
            world.animation.sceneLiveActions.Add(suit);
            return world;
        }

        public static LiveInputFrame Frame(double seconds, float hipsHeight)
        {
            var frame = new LiveInputFrame(new TimeLong(seconds));
            frame.bones["Hips"] = new BonePose(new Vector3(0, hipsHeight, 0), Quaternion.CreateFromYawPitchRoll(hipsHeight, 0, 0));
            return frame;
        }
    }
}
