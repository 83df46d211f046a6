using System.Threading.Tasks;
using DeviceLibrary;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Components.Animation;
using EntityTypes;
using Studio2.Tests.Entities;
using StudioRuntimes;

namespace Studio2.Tests.Export
{
    /// <summary>Takes recorded in an opened scene from a suit streaming frames.</summary>
    internal static class RecordedTakes
    {
        /// <summary>An actor with a hips bone and a Smartsuit Pro (of the given model) paired to it, in the scene's world.</summary>
        public static BodyCaptureLiveAction AddActorWithSuit(IStudioScene scene, out Entity actor, InputDevices suitModel = InputDevices.SmartsuitPro)
        {
            actor = new Entity("Actor");
            actor.AddComponent(new NewtonComponent());
            actor.AddComponent(new AnimatableComponent());
            actor.AddChild(new Entity("Hips"));
            scene.world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            suitEntity.AddComponent(new SmartsuitProComponent("SP-1", suitModel));
            scene.world.AddEntity(suitEntity);
            // Pairing makes the suit's frames drive this actor.
            var suit = new BodyCaptureLiveAction("Suit", "SP-1", suitEntity) { pairedTarget = actor };
            scene.world.animation.sceneLiveActions.Add(suit);
            return suit;
        }

        /// <summary>
        /// Records a take of the given length from the inputs (frames every 0.1 s; a face input streams a jaw blendshape)
        /// and returns its clip.
        /// </summary>
        public static async Task<IClipPlayer> Record(IStudioScene scene, string name, double seconds, params BaseLiveAction[] inputs)
        {
            await scene.worldAnimatorController.Record(TimeLong.zero, name, new RecordingContext());
            // Repeated additions of 0.1 drift, so the small margin keeps the last frame at the
            // full length; 1.0 s gives 11 frames, at 0, 0.1 … 1.0.
            for (var t = 0d; t <= seconds + 1e-9; t += 0.1)
            {
                foreach (var input in inputs)
                {
                    // Values grow with t so successive frames differ.
                    var frame = EntityTestWorlds.Frame(20 + t, 1f + (float)t);
                    if (input is FaceCaptureLiveAction)
                        frame.blendshapes["jawOpen"] = (float)t;
                    input.PushFrame(frame);
                }
            }
            // Stopping returns the recorded take as a clip.
            return await scene.worldAnimatorController.StopRecording(TimeLong.zero, null, false, false);
        }
    }
}
