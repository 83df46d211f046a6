using System.Linq;
using System.Threading.Tasks;
using DeviceSimulators;
using Entities.Components;
using Entities.Pipeline;
using EntityTypes.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Tests.Team;
using Xunit;

namespace Studio2.Tests.SceneView
{
    [Collection(TeamBackendCollection.NAME)]
    public class ContextMenuTests
    {
        private static IContextMenuItem Item(System.Collections.Generic.IEnumerable<IContextMenuItem> menu, string name) =>
            menu.OfType<ContextMenuItem>().Single(x => x.Name == name);

        // D2: the actor's menu offers the connected suit for pairing and choosing it pairs; removing asks first.
        [Fact]
        public async Task D2_ActorMenuPairsWithTheLiveSuit_AndRemovingAsksForConfirmation()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var scene = host.Runtime.OpenScene("D2");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS52@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.LiveInput].Entries.Count == 1 &&
                                                         scene.world.animation.sceneLiveActions.Single().IsDataReceiverLive());
            var row = host.Row(SceneElementType.Actor, "Actor");

            row.OpenContextMenu();
            var pairing = (ContextMenuItem)Item(row.value.ContextMenuItems, "Pair with live input");
            Assert.False(Item(row.value.ContextMenuItems, "Unpair live input").CanBeClicked);
            Assert.True(pairing.SubItems.Single().Click());
            var newton = actor.GetComponent<NewtonComponent>();
            await SceneOutlinerHost.RunFramesUntil(() => newton.TryGetPairedBodyCapture(out _));
            row.OpenContextMenu();
            Assert.True(Item(row.value.ContextMenuItems, "Unpair live input").CanBeClicked);

            Assert.True(Item(row.value.ContextMenuItems, "Remove from scene").Click());
            Assert.True(host.Confirmation.IsVisible);
            Assert.Contains(actor.name, host.Confirmation.Message);
            Assert.Contains(actor, scene.world.RootEntities);
            host.Confirmation.Confirm();
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Actor, "Actor") == null);
            Assert.DoesNotContain(actor, scene.world.RootEntities);
            Assert.False(host.Confirmation.IsVisible);
        }
    }
}
