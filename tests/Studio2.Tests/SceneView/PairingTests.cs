/*
 * Checks body-capture pairing for a scene holding an actor and a suit whose receiver is set live.
 * The suit must be the only device offered for body capture, and pairing it must leave it as the
 * actor's paired body capture.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using DeviceLibrary;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using Studio2.Tests.Entities;
using Xunit;

namespace Studio2.Tests.SceneView
{
    public class PairingTests
    {
        [Fact]
        public async Task D3_the_live_suit_is_offered_for_an_actor_and_pairing_pairs_it()
        {
            // Prefs set up earlier are kept, and a new one is made only when none exists.
            StudioRuntimeUnity.playerPrefs ??= new StudioPlayerPrefs();
            var scene = EntityTestWorlds.CreateSceneWithActorAndSuit("SP-7", out var actor, out var suitComponent, out var suit);
            var world = scene.world;
            // The suit is marked live before the manager is asked which devices it can offer.
            suit.SetDataReceiverLive(true);
            var newton = actor.GetComponent<NewtonComponent>();
            var pairing = new InputPairingManager(new StudioMixPanelTrackingManagerDummy(), null);

            var offered = pairing.GetPairableInputDevices(InputDeviceTypes.BodyCapture, world);
            // The single offered device is passed straight back, so the pairing uses the same
            // component that was offered.
            await pairing.PairLiveInputWithActor(scene, newton, offered.Values.Single());

            Assert.Same(suitComponent, offered.Values.Single());
            Assert.True(newton.TryGetPairedBodyCapture(out var paired));
            Assert.Same(suitComponent, paired.device);
        }
    }
}
