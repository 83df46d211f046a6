using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using DeviceLibrary;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;
using Entities.Pipeline;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using Xunit;

namespace Studio2.Tests.SceneView
{
    public class PairingTests
    {
        [Fact]
        public async Task D3_the_live_suit_is_offered_for_an_actor_and_pairing_pairs_it()
        {
            StudioRuntimeUnity.playerPrefs ??= new StudioPlayerPrefs();
            var world = new World("Pairing");
            var scene = new StudioScene(new SceneId("s"), new ProjectId("p"), world);
            var actor = EntityFactory.CreateEntityWithActorProfile();
            world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            var suitComponent = suitEntity.AddComponent(new SmartsuitProComponent("SP-7"));
            world.AddEntity(suitEntity);
            var suit = new BodyCaptureLiveAction("Suit", "SP-7", suitEntity);
            world.animation.sceneLiveActions.Add(suit);
            suit.SetDataReceiverLive(true);
            var newton = actor.GetComponent<NewtonComponent>();
            var pairing = new InputPairingManager(new StudioMixPanelTrackingManagerDummy(), null);

            var offered = pairing.GetPairableInputDevices(InputDeviceTypes.BodyCapture, world);
            await pairing.PairLiveInputWithActor(scene, newton, offered.Values.Single());

            Assert.Same(suitComponent, offered.Values.Single());
            Assert.True(newton.TryGetPairedBodyCapture(out var paired));
            Assert.Same(suitComponent, paired.device);
        }
    }
}
