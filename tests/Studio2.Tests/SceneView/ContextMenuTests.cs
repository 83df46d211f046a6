/*
 * Tests the scene outliner's context menus against both the scene model and the row view models.
 * Each test opens a scene through SceneOutlinerHost, adds entities, clips and simulated devices,
 * and runs frames until the rows appear. It then opens a row's menu, finds items by name with
 * Item, clicks them and checks the result. The first test covers pairing an actor with live
 * devices, confirmed removal, and undo and redo of an actor removed before his clip. The second
 * checks that the folder, clip, live-input, coil, character and generic-entity menus enable items
 * according to the item's state.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using DeviceSimulators;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Animation;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Pipeline;
using EntityTypes.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using Xunit;

namespace Studio2.Tests.SceneView
{
    [Collection(TeamBackendCollection.NAME)]
    public class ContextMenuTests
    {
        /// <summary>
        /// Single fails the test when no entry or more than one entry of type ContextMenuItem has
        /// the name; OutlinerTests also calls this helper.
        /// </summary>
        internal static ContextMenuItem Item(System.Collections.Generic.IEnumerable<IContextMenuItem> menu, string name) =>
            menu.OfType<ContextMenuItem>().Single(x => x.Name == name);

        // D2: the actor's menu offers the connected suit and glove for pairing and choosing them pairs; removing asks first and unpairs them; with his clip removed after him,
        // Ctrl+Z gives the clip back with no actor, then the actor with his pairings and the clip's target, rows and model agreeing through Ctrl+Y, Ctrl+Y, Ctrl+Z, Ctrl+Z;
        // unpairing all devices then unpairs both.
        [Fact]
        public async Task D2_ActorMenuPairsWithTheLiveSuitAndGlove_AndRemovingAsksForConfirmation_AndItsUndoGivesBackThePairingsAndTheClipsTarget()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var scene = host.Runtime.OpenScene("D2");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            // A simulated suit and right glove are attached to the runtime's receiver and remote
            // API; using detaches them when the test ends.
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS52@wifi; glove-right:SG52R@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            // Both devices must have rows and live data before the actor's pairing menu can list
            // them.
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.LiveInput].Entries.Count == 2 &&
                                                         scene.world.animation.sceneLiveActions.All(x => x.IsDataReceiverLive()));
            // The clip targets the actor's AnimatableComponent, so removing the actor is expected
            // to clear the clip motion's target actor.
            var clip = new ActorClip("Leap") { mainTarget = new ComponentReference(actor.GetComponent<AnimatableComponent>()) };
            scene.world.animation.sceneAnimationClips.Add(clip);
            var row = host.Row(SceneElementType.Actor, "Actor");

            // Items are read after each OpenContextMenu, and the menu is reopened at every point
            // where the state should have changed.
            row.OpenContextMenu();
            var pairing = Item(row.value.ContextMenuItems, "Pair with live input");
            Assert.False(Item(row.value.ContextMenuItems, "Unpair live input").CanBeClicked);
            // One sub-item for each connected device, the suit and the right glove.
            Assert.Equal(2, pairing.SubItems.Count);
            Assert.All(pairing.SubItems, x => Assert.True(x.Click()));
            var newton = actor.GetComponent<NewtonComponent>();
            // True only when the suit and the right glove are both paired.
            bool Paired() => newton.TryGetPairedBodyCapture(out _) && newton.TryGetPairedSmartgloveRight(out _);
            await SceneOutlinerHost.RunFramesUntil(Paired);
            row.OpenContextMenu();
            Assert.True(Item(row.value.ContextMenuItems, "Unpair live input").CanBeClicked);

            // Clicking Remove only asks first; the actor stays in the scene until Confirm.
            Assert.True(Item(row.value.ContextMenuItems, "Remove from scene").Click());
            Assert.True(host.Confirmation.IsVisible);
            Assert.Contains(actor.name, host.Confirmation.Message);
            Assert.Contains(actor, scene.world.RootEntities);
            host.Confirmation.Confirm();
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Actor, "Actor") == null);
            Assert.DoesNotContain(actor, scene.world.RootEntities);
            Assert.False(host.Confirmation.IsVisible);
            // These live-input view models are kept and compared by identity after each undo and
            // redo, so the same objects must be re-paired.
            var inputs = host.Sections[SceneElementType.LiveInput].Entries.Select(x => (UILiveInput)x.value).ToList();
            // Null while the clip has no row; Single expects the clip to hold exactly one motion.
            UIClipMotion Leap() => ((UIClip)host.Row(SceneElementType.Clip, "Leap")?.value)?.ClipMotions.Single();
            Assert.False(newton.TryGetPairedBodyCapture(out _) || newton.TryGetPairedSmartgloveRight(out _) || inputs.Any(x => x.HasPairedActor) || Leap().HasTargetActor);

            // his clip is removed too; undone, it comes back with no actor until he does, and Ctrl+Y removes both again in order
            var errors = host.CaptureLoggedErrors();
            var clipRow = host.Row(SceneElementType.Clip, "Leap");
            clipRow.OpenContextMenu();
            Assert.True(Item(clipRow.value.ContextMenuItems, "Remove from scene").Click());
            host.Confirmation.Confirm();
            await SceneOutlinerHost.RunFramesUntil(() => Leap() == null);
            // The actor was removed first and the clip second. Ctrl+Z restores the clip without
            // the actor, and a second Ctrl+Z restores the actor. Ctrl+Y removes the actor again
            // and a second Ctrl+Y removes the clip. Two more Ctrl+Z restore clip then actor; each
            // tuple holds the key and the expected actor and clip presence.
            var steps = new[] { (UnityEngine.KeyCode.Z, false, true), (UnityEngine.KeyCode.Z, true, true), (UnityEngine.KeyCode.Y, false, true),
                                (UnityEngine.KeyCode.Y, false, false), (UnityEngine.KeyCode.Z, false, true), (UnityEngine.KeyCode.Z, true, true) };
            foreach (var (key, hasActor, hasClip) in steps)
            {
                SceneOutlinerHost.PressCtrl(key);
                // Frames run until both rows match the step's expectation, and only then are the
                // details asserted.
                await SceneOutlinerHost.RunFramesUntil(() => (host.Row(SceneElementType.Actor, "Actor") != null) == hasActor && (Leap() != null) == hasClip);
                var actorRow = (UIActor)host.Row(SceneElementType.Actor, "Actor")?.value;
                Assert.Equal(hasActor, Paired());
                // actorRow is null while the actor is absent, so every input must then have no
                // paired actor; otherwise all inputs point to the restored row.
                Assert.All(inputs, x => Assert.Same(actorRow, x.PairedActor));
                Assert.Same(actorRow, Leap()?.TargetActor);
                Assert.Equal(hasClip, scene.world.animation.sceneAnimationClips.Contains(clip));
                // The clip's target entity stays the same actor object even while that actor is
                // out of the scene.
                Assert.Same(actor, clip.mainTarget.component.entity);
                // With the actor, the paired suit and right glove are both among the kept inputs
                // (count 2). Without him both entries are null and match none of the inputs (count
                // 0).
                Assert.Equal(hasActor ? 2 : 0, new[] { actorRow?.PairedSuit, actorRow?.PairedGloveRight }.Intersect(inputs).Count());
            }
            // Looked up again because the earlier row went away with the actor's removal.
            row = host.Row(SceneElementType.Actor, "Actor");
            row.OpenContextMenu();
            // "Unpair all devices" is a sub-item of "Unpair live input".
            Assert.True(Item(Item(row.value.ContextMenuItems, "Unpair live input").SubItems, "Unpair all devices").Click());
            // Waits until the model, the inputs and the actor's row all show no pairing.
            await SceneOutlinerHost.RunFramesUntil(() => !newton.TryGetPairedBodyCapture(out _) && !newton.TryGetPairedSmartgloveRight(out _) && !inputs.Any(x => x.HasPairedActor) && !((UIActor)row.value).HasPairedDevices);
            Assert.Empty(errors);
        }
        // D2: the clip, folder, live-input, Coil Pro, character and generic-entity menus offer what the item's state allows.
        [Fact]
        public async Task D2_OtherMenusFollowTheItemsState()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var scene = host.Runtime.OpenScene("D2 menus");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            scene.world.AddEntity(actor);
            // A humanoid and animatable entity lists as a character. The prop has neither
            // component and lists as a generic entity, placed off the origin so the reset at the
            // end has an effect to check.
            var character = new Entity("Character");
            character.AddComponent(new HumanoidComponent());
            character.AddComponent(new AnimatableComponent());
            scene.world.AddEntity(character);
            var prop = new Entity("Prop");
            prop.transform.localPosition = new Vector3(1, 2, 3);
            scene.world.AddEntity(prop);
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Actor, "Actor") != null);   // the scene view mirrors entities a frame later
            var clip = new ActorClip("Walk") { mainTarget = new ComponentReference(actor.GetComponent<AnimatableComponent>()) };
            scene.world.animation.sceneAnimationClips.Add(clip);
            await ScenePresenter.instance.RequestCreateFolder("Takes");
            // A simulated suit and coil; the wait below expects one row each, plus the prop's
            // generic-entity row.
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS54@wifi; coil:CP54@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.LiveInput].Entries.Count == 1 &&
                                                         host.Sections[SceneElementType.CoilPro].Entries.Count == 1 &&
                                                         host.Sections[SceneElementType.GenericEntity].Entries.Count == 1);

            // folder and clip: contents can only be deleted with a populated folder; a clip moves to any other folder
            var folderRow = host.Row(SceneElementType.Folder, "Takes");
            folderRow.OpenContextMenu();
            // The folder is still empty here, so deleting it with its contents is offered but
            // disabled.
            Assert.False(Item(folderRow.value.ContextMenuItems, "Delete folder and contents").CanBeClicked);
            var clipRow = host.Row(SceneElementType.Clip, "Walk");
            clipRow.OpenContextMenu();
            Assert.True(Item(clipRow.value.ContextMenuItems, "Move to folder").SubItems.Single(x => x.Name == "Takes").Click());
            // Inside the folder the clip no longer has a top-level row, so Row returns null.
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Clip, "Walk") == null);
            folderRow.OpenContextMenu();
            Assert.True(Item(folderRow.value.ContextMenuItems, "Delete folder and contents").CanBeClicked);
            Assert.True(Item(folderRow.value.ContextMenuItems, "Delete folder").Click());   // keeps its clip, after confirmation
            host.Confirmation.Confirm();
            // After the folder is deleted the clip has a top-level row again, and it is still in
            // the scene's clips.
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Folder, "Takes") == null && host.Row(SceneElementType.Clip, "Walk") != null);
            Assert.Contains(clip, scene.world.animation.sceneAnimationClips);

            // live input: paired from its own menu, then offers to unpair from that actor
            var suitRow = host.Sections[SceneElementType.LiveInput].Entries.Single();
            suitRow.OpenContextMenu();
            // Pairing from the suit's own menu lists actors by name.
            Assert.True(Item(suitRow.value.ContextMenuItems, "Pair with actor").SubItems.Single(x => x.Name == "Actor").Click());
            await SceneOutlinerHost.RunFramesUntil(() => actor.GetComponent<NewtonComponent>().TryGetPairedBodyCapture(out _));
            suitRow.OpenContextMenu();
            // Once paired, pairing is disabled and the unpair item carries the actor's name.
            // Unpairing takes effect without waiting for frames, unlike pairing.
            Assert.False(Item(suitRow.value.ContextMenuItems, "Pair with actor").CanBeClicked);
            Assert.True(Item(suitRow.value.ContextMenuItems, "Unpair from Actor").Click());
            Assert.False(actor.GetComponent<NewtonComponent>().TryGetPairedBodyCapture(out _));

            // Coil Pro: its visibility is a check mark that toggles; the 3D view's floor disc shows the capture space as set, and hides with the coil
            var coilRow = host.Sections[SceneElementType.CoilPro].Entries.Single();
            // The floor disc is a child of the visualizer found by its clone name; its material's
            // _GradientAlpha reads 0.3 while shown and 0 while hidden.
            var disc = EntityVisualizer.Instance.transform.Cast<UnityEngine.Transform>()
                .Single(t => t.name == "coilFloorGradientPrefab(Clone)").GetComponent<UnityEngine.MeshRenderer>().material;
            Assert.Equal(0.3f, disc.GetFloat("_GradientAlpha"));
            coilRow.OpenContextMenu();
            var shown = Item(coilRow.value.ContextMenuItems, "Show Coil Pro");
            Assert.True(shown.IsChecked);
            // Clicks run inside a frame so the disc's alpha is already updated when it is read
            // right after.
            UnityHost.InFrame(() => shown.Click());
            Assert.Equal(0f, disc.GetFloat("_GradientAlpha"));
            coilRow.OpenContextMenu();
            Assert.False(Item(coilRow.value.ContextMenuItems, "Show Coil Pro").IsChecked);
            UnityHost.InFrame(() => Item(coilRow.value.ContextMenuItems, "Show Coil Pro").Click());
            Assert.Equal(0.3f, disc.GetFloat("_GradientAlpha"));
            // After the coil is hidden (0) and shown again (0.3), toggling the capture space hides
            // the disc again (0).
            UnityHost.InFrame(() => Item(coilRow.value.ContextMenuItems, "Show capture space").Click());
            Assert.Equal(0f, disc.GetFloat("_GradientAlpha"));

            // character: camera follow turns into stop; generic entity: back to the world origin
            var characterRow = host.Row(SceneElementType.Character, "Character");
            characterRow.OpenContextMenu();
            // The follow click is not asserted; the reopened menu offering "Stop camera follow"
            // shows that it took effect.
            Item(characterRow.value.ContextMenuItems, "Follow with camera").Click();
            characterRow.OpenContextMenu();
            Assert.True(Item(characterRow.value.ContextMenuItems, "Stop camera follow").Click());
            Assert.False(ScenePresenter.instance.IsCameraFollowActive);
            var propRow = host.Row(SceneElementType.GenericEntity, "Prop");
            propRow.OpenContextMenu();
            Item(propRow.value.ContextMenuItems, "Reset to world origin").Click();
            Assert.Equal(Vector3.Zero, prop.transform.localPosition);
        }
    }
}
