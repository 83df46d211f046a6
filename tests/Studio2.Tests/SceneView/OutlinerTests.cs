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

        // D1: a loaded scene fills one row per kind under its section, its saved suit (still paired) and Coil Pro going live when they connect; a click on an actor
        // in the 3D view selects its row and the suit's row dropped on it there pairs the suit with it; a row renames its entity; a folder takes a clip row, not a character row.
        [Fact]
        public async Task D1_LoadedSceneFillsEachSection_ActorIn3DViewTakesClickAndDrop_RenameRenamesTheActor_FolderTakesOnlyClips()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var earlier = new World("Coil only");
            earlier.AddEntity(SavedCoil());
            var earlierId = host.Runtime.OpenScene("Earlier", earlier).sceneId;   // a Coil Pro watched in an earlier scene of the session
            await SceneOutlinerHost.RunFramesUntil(() => host.Sections[SceneElementType.CoilPro].Entries.Count == 1);
            StudioRuntimeUnity.CloseScene(earlierId);
            var scene = host.Runtime.OpenScene("D1", SavedScene());
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS53@wifi; coil:CP53@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
            await SceneOutlinerHost.RunFramesUntil(() => scene.world.GetLiveActionByDeviceID("SS53")?.IsDataReceiverLive() == true &&
                                                         scene.world.GetLiveActionByDeviceID("CP53")?.IsDataReceiverLive() == true);

            Assert.Equal(2, host.Sections[SceneElementType.Actor].Entries.Count);
            foreach (var section in new[] { SceneElementType.Character, SceneElementType.Clip, SceneElementType.LiveInput, SceneElementType.CoilPro })
                Assert.Single(host.Sections[section].Entries);
            Assert.Equal(2, scene.world.RootEntities.Count(x => x.GetComponent<BaseLiveInputComponent>() != null));
            Assert.True(((UICoilDevice)host.Sections[SceneElementType.CoilPro].Entries.Single().value).IsLive);
            Assert.Same(host.Row(SceneElementType.Actor, "Actor").value, ((UILiveInput)host.Sections[SceneElementType.LiveInput].Entries.Single().value).PairedActor);
            Assert.Empty(host.Sections[SceneElementType.Folder].Entries);

            var bobRow = host.Row(SceneElementType.Actor, "Bob");
            Assert.True(EntityVisualizer.Instance.TryGetVisualizedEntity(scene.world.RootEntities.Single(x => x.name == "Bob"), out var bob));
            var viewport = new GameObject("3D viewport").AddComponent<Viewport3DHoverHandler>();
            UnityHost.InFrame(() => viewport.OnPointerEnter(new PointerEventData(null)));   // the pointer enters the 3D view
            UnityHost.InFrame(() => bob.gameObject.SendMessage("OnMouseDown"));
            Assert.Same(bobRow.value, ScenePresenter.instance.SelectedSceneItem);
            var suitRow = (UILiveInput)host.Sections[SceneElementType.LiveInput].Entries.Single().value;
            UnityHost.InFrame(() => bob.GetComponent<DragAndDropReceiver3D>().ReceiveDrop(suitRow.SenderInitializationArgs));
            await SceneOutlinerHost.RunFramesUntil(() => suitRow.PairedActor == bobRow.value);

            var actorRow = host.Row(SceneElementType.Actor, "Actor");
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
            var folder = (UIClipFolder)host.Sections[SceneElementType.Folder].Entries.Single().value;
            var characterDrag = ((UICharacter)host.Sections[SceneElementType.Character].Entries.Single().value).SenderInitializationArgs;
            Task characterDrop = null;
            UnityHost.InFrame(() => characterDrop = ((SceneOutlinerInstancerClip)host.Sections[SceneElementType.Clip]).DropOnFolder(new DragAndDropOperationEventArgs(characterDrag.senderTypes, characterDrag), folder));
            await characterDrop;   // not taken: the folder stays empty
            var clip = scene.world.animation.sceneAnimationClips.Single();
            var drag = new DragAndDropSenderInitializationArgs(DragAndDropObjectType.CLIP, clipPlayerToSend: clip);
            await ((SceneOutlinerInstancerClip)host.Sections[SceneElementType.Clip]).DropOnFolder(new DragAndDropOperationEventArgs(DragAndDropObjectType.CLIP, drag), folder);

            Assert.Empty(host.Sections[SceneElementType.Clip].Entries);
            Assert.Equal("Walk", folder.FolderItems.Single().Name);
            Assert.True(scene.IsInFolder((ISceneElement)clip, out _));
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
