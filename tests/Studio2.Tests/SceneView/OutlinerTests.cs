using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using DeviceSimulators;
using Entities;
using Entities.Animation;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.Pipeline;
using EntityTypes.Enums;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio2.Tests.SceneView
{
    [Collection(TeamBackendCollection.NAME)]
    public class OutlinerTests
    {
        /// <summary>A scene as saved after a session: two actors (one not in the clip), a character, a clip and the entities of the suit (paired with the first actor) and Coil Pro that were live.</summary>
        private static World SavedScene()
        {
            var world = new World("D1");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            world.AddEntity(actor);
            var bob = EntityFactory.CreateEntityWithActorProfile();
            bob.name = "Bob";
            world.AddEntity(bob);
            var character = new Entity("Character");
            character.AddComponent(new HumanoidComponent());
            character.AddComponent(new AnimatableComponent());
            world.AddEntity(character);
            var suit = new Entity("Suit");
            suit.AddComponent(new SmartsuitProComponent("SS53"));
            world.AddEntity(suit);
            world.SetPairing(actor.GetComponent<NewtonComponent>(), LayerRole.Suit, suit.GetComponent<SmartsuitProComponent>().CreateLiveAction());
            world.AddEntity(SavedCoil());
            world.animation.sceneAnimationClips.Add(new ActorClip("Walk") { mainTarget = new ComponentReference(actor.GetComponent<AnimatableComponent>()) });
            return world;
        }

        private static Entity SavedCoil()
        {
            var coil = new Entity("Coil");
            coil.AddComponent(new CoilProComponent("CP53"));
            coil.AddComponent(new AnimatableComponent());
            return coil;
        }

        /// <summary>A row dragged and released on a drop target, in frames as the event system gives them: the drop only while the row's drag is on.</summary>
        private static void DragRow(SceneOutlinerEntry row, IDropHandler target)
        {
            var pointer = new PointerEventData(null) { pointerDrag = row.gameObject };
            UnityHost.InFrame(() => row.OnBeginDrag(pointer));
            UnityHost.InFrame(() => { if (pointer.pointerDrag != null) target.OnDrop(pointer); });
        }

        // D1, D3: a loaded scene fills one row per kind under its section, its saved suit (still paired) and Coil Pro going live when they connect; a click on an actor
        // in the 3D view selects its row, a click on the suit there does nothing; rows dragged onto an actor's row pair the suit with it or retarget it to the character,
        // the left glove's row released over the hovered actor in the 3D view pairs the glove and the right glove's row dropped on him takes his right hand, a clip's changes nothing; a row renames its entity; a folder row takes a clip row, not a character row.
        [Fact]
        public async Task D1_LoadedSceneFillsEachSection_RowsDroppedOnActorsPairAndRetarget_RenameRenamesTheActor_FolderTakesOnlyClips()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var earlier = new World("Coil only");
            earlier.AddEntity(SavedCoil());
            var earlierId = host.Runtime.OpenScene("Earlier", earlier).sceneId;   // a Coil Pro watched in an earlier scene of the session
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.CoilPro].Entries.Count == 1);
            StudioRuntimeUnity.CloseScene(earlierId);
            var scene = host.Runtime.OpenScene("D1", SavedScene());
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS53@wifi; glove-left:SG53L@wifi; glove-right:SG53R@wifi; coil:CP53@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            await SceneOutlinerHost.RunFramesUntil(() => new[] { "SS53", "SG53L", "SG53R", "CP53" }.All(x => scene.world.GetLiveActionByDeviceID(x)?.IsDataReceiverLive() == true));

            Assert.Equal(2, host.Sections[SceneElementType.Actor].Entries.Count);
            foreach (var section in new[] { SceneElementType.Character, SceneElementType.Clip, SceneElementType.CoilPro })
                Assert.Single(host.Sections[section].Entries);
            Assert.Equal(3, host.Sections[SceneElementType.LiveInput].Entries.Count);
            Assert.Equal(4, scene.world.RootEntities.Count(x => x.GetComponent<BaseLiveInputComponent>() != null));
            Assert.True(((UICoilDevice)host.Sections[SceneElementType.CoilPro].Entries.Single().value).IsLive);
            var suitRow = host.Sections[SceneElementType.LiveInput].Entries.Single(x => x.DragPayload.senderTypes == DragAndDropObjectType.INPUT_DEVICE_BODY);
            var gloveRow = host.Sections[SceneElementType.LiveInput].Entries.Single(x => x.DragPayload.senderTypes == DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT);
            var rightGloveRow = host.Sections[SceneElementType.LiveInput].Entries.Single(x => x.DragPayload.senderTypes == DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT);
            Assert.Same(host.Row(SceneElementType.Actor, "Actor").value, ((UILiveInput)suitRow.value).PairedActor);
            Assert.Empty(host.Sections[SceneElementType.Folder].Entries);

            var errors = host.CaptureLoggedErrors();
            var bobRow = host.Row(SceneElementType.Actor, "Bob");
            Assert.True(EntityVisualizer.Instance.TryGetVisualizedEntity(scene.world.RootEntities.Single(x => x.name == "Bob"), out var bob));
            Assert.True(EntityVisualizer.Instance.TryGetVisualizedEntity(scene.world.RootEntities.Single(x => x.name == "Suit"), out var suit));
            var viewport = new GameObject("3D viewport").AddComponent<Viewport3DHoverHandler>();
            UnityHost.InFrame(() => viewport.OnPointerEnter(new PointerEventData(null)));   // the pointer enters the 3D view
            UnityHost.InFrame(() => bob.gameObject.SendMessage("OnMouseDown"));
            Assert.Same(bobRow.value, ScenePresenter.instance.SelectedSceneItem);
            UnityHost.InFrame(() => suit.gameObject.SendMessage("OnMouseDown"));   // a device has no row to select
            Assert.Same(bobRow.value, ScenePresenter.instance.SelectedSceneItem);
            DragRow(suitRow, bobRow);
            await SceneOutlinerHost.RunFramesUntil(() => ((UILiveInput)suitRow.value).PairedActor == bobRow.value);
            UnityHost.InFrame(() => bob.gameObject.SendMessage("OnMouseEnter"));
            DragRow(gloveRow, viewport);
            await SceneOutlinerHost.RunFramesUntil(() => ((UILiveInput)gloveRow.value).PairedActor == bobRow.value);
            DragRow(rightGloveRow, bobRow);   // each glove in its own hand's slot: selecting Bob marks both
            await SceneOutlinerHost.RunFramesUntil(() => ((UILiveInput)rightGloveRow.value).PairedActor == bobRow.value);
            Assert.Same(gloveRow.value, ((UIActor)bobRow.value).PairedGloveLeft);
            Assert.Same(rightGloveRow.value, ((UIActor)bobRow.value).PairedGloveRight);
            UnityHost.InFrame(bobRow.Select);
            Assert.True(gloveRow.IsSecondarySelected && rightGloveRow.IsSecondarySelected);
            DragRow(host.Sections[SceneElementType.Clip].Entries.Single(), viewport);
            var actorRow = host.Row(SceneElementType.Actor, "Actor");
            DragRow(host.Row(SceneElementType.Character, "Character"), actorRow);
            await SceneOutlinerHost.RunFramesUntil(() => ((UIActor)actorRow.value).IsRetargeted);
            Assert.Same(bobRow.value, ((UILiveInput)gloveRow.value).PairedActor);
            Assert.Empty(errors);

            actorRow.StartRename();
            actorRow.SubmitRename("Alice");
            Assert.Equal("Alice", scene.world.RootEntities.First(x => x.GetComponent<NewtonComponent>() != null).name);
            Assert.Same(actorRow, host.Row(SceneElementType.Actor, "Alice"));
            ScenePresenter.instance.CycleVisibilityState(actorRow.value);   // the earlier scene's coil watches do not catch the actor's change: it can be undone
            Assert.True(scene.Undo());
            Assert.Equal(EntityVisibilityState.Visible, scene.world.RootEntities.First().GetComponent<AnimatableComponent>().entityVisibilityState);

            host.Sections[SceneElementType.Clip].Entries.Single().DoubleClick();   // the clip view lists only the clip's actor
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.Actor].Entries.Count == 1);
            Assert.Same(actorRow, host.Sections[SceneElementType.Actor].Entries.Single());
            ScenePresenter.instance.DeselectActiveClip();
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.Actor].Entries.Count == 2);

            host.Sections[SceneElementType.Clip].PressAddButton();
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.Folder].Entries.Count == 1);
            var folderRow = host.Sections[SceneElementType.Folder].Entries.Single();
            var folder = (UIClipFolder)folderRow.value;
            DragRow(host.Row(SceneElementType.Character, "Character"), folderRow);   // not taken: the folder stays empty
            DragRow(host.Sections[SceneElementType.Clip].Entries.Single(), folderRow);
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.Clip].Entries.Count == 0);

            Assert.Equal("Walk", folder.FolderItems.Single().Name);
            Assert.True(scene.IsInFolder((ISceneElement)scene.world.animation.sceneAnimationClips.Single(), out _));
            Assert.Empty(errors);
        }

        // D1: with two characters and two actors, H on a selected row tells of its visibility change once; with one character removed from the scene, the other's row still follows its changes.
        [Fact]
        public async Task D1_AVisibilityChangeIsToldOnceAmongSeveralCharactersAndActors_AndTheRestStillFollowAfterOneIsRemoved()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var world = new World("D1 visibility");
            foreach (var name in new[] { "Ann", "Ben" })
            {
                var character = new Entity(name);
                character.AddComponent(new HumanoidComponent());
                character.AddComponent(new AnimatableComponent());
                world.AddEntity(character);
                var actor = EntityFactory.CreateEntityWithActorProfile();
                actor.name = name + "'s actor";
                world.AddEntity(actor);
            }
            var scene = host.Runtime.OpenScene("D1 visibility", world);
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.Character].Entries.Count == 2 && host.Sections[SceneElementType.Actor].Entries.Count == 2);
            int told = 0;
            ScenePresenter.instance.CharacterHandler.onVisibilityChanged += (_, _) => told++;
            ScenePresenter.instance.ActorHandler.onVisibilityChanged += (_, _) => told++;
            foreach (var row in new[] { host.Row(SceneElementType.Character, "Ann"), host.Row(SceneElementType.Actor, "Ann's actor") })
            {
                UnityHost.InFrame(row.Select);
                Capture.PlaybackPanelTests.PressKeys(KeyCode.H);
            }
            Assert.Equal(2, told);

            var ann = host.Row(SceneElementType.Character, "Ann");
            ann.OpenContextMenu();
            Assert.True(ContextMenuTests.Item(ann.value.ContextMenuItems, "Remove from scene").Click());
            host.Confirmation.Confirm();
            await SceneOutlinerHost.RunFramesUntil(() => host.Row(SceneElementType.Character, "Ann") == null);
            var ben = host.Row(SceneElementType.Character, "Ben");
            UnityHost.InFrame(ben.Select);
            Capture.PlaybackPanelTests.PressKeys(KeyCode.H);
            Assert.Equal(scene.world.RootEntities.Single(x => x.name == "Ben").GetComponent<AnimatableComponent>().entityVisibilityState, ((UICharacter)ben.value).VisibilityState);
            Assert.Equal(3, told);
        }

        // D1: a scene opened from the dashboard is opened on the main thread, so a Coil Pro connected before gets its row in every opening.
        [Fact]
        public async Task D1_ACoilProConnectedBeforeTheDashboardOpensASceneHasItsRowInEveryOpening()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            using var rack = SimulatedDeviceRack.FromSpecification("coil:CP56@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            await SceneOutlinerHost.RunFramesUntil(() => StudioRuntimeUnity.WifiManager.ConnectedDevices.Any(x => x.DeviceID == "CP56" && x.HasInitialized));
            var project = await StudioRuntimeUnity.dashboardAPI.CreateProject("Coil shoot");
            int loadedOnThread = 0;
            StudioRuntimeUnity.sceneManager.onSceneLoaded += (_, _) => loadedOnThread = System.Environment.CurrentManagedThreadId;
            for (int i = 0; i < 2; i++)
            {
                var take = await StudioRuntimeUnity.dashboardAPI.CreateScene(project.project_id, "Take " + i);
                var opening = StudioRuntimeUnity.OpenScene(take, SceneOpenSources.PROJECTS_VIEW, false);
                int frameThread = System.Environment.CurrentManagedThreadId;
                while (!opening.IsCompleted)
                    UnityPlayerLoop.RunFrame(0.02f);   // frames go on while the scene opens, as the player's do
                Assert.Equal(frameThread, loadedOnThread);   // the scene view took the scene in a frame
                await SceneOutlinerHost.RunFramesUntil(() => StudioRuntimeUnity.sceneManager.GetActiveIStudioScene().world.GetLiveActionByDeviceID("CP56") != null);
                await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.CoilPro].Entries.Count == 1);
            }
            StudioRuntimeUnity.CloseScene(StudioRuntimeUnity.activeSceneId);
        }
    }
}
