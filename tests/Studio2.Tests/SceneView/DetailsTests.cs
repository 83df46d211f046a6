/*
 * Tests the details panels. They cover the humanoid panel's bone map and bone list, which
 * component methods are offered as actions and when they may run, and, inside an ActorSceneHost,
 * the entity details panel following the outliner selection while the action details list a live
 * input's properties. Each Unity panel is assembled by hand from inactive GameObjects, and its
 * serialized fields are set through UnityHost.SetField before activation. Unity does not run Awake
 * or OnEnable on inactive objects, so the panels start with their references already in place.
 */
using System;
using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Animation.Actions.LiveActions;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.Methods;
using Entities.Persistence;
using EntityTypes.Animation;
using Studio2.Scripts.Views.DetailsView;
using Studio2.Scripts.Views.DetailsView.Cells;
using Studio2.Scripts.Views.DetailsView.UI;
using Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent;
using Studio2.Scripts.DetailsView.UI;
using Studio2.Scripts.Views.DetailsView.UI.ActionDetailsPanel;
using Entities.Pipeline;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio2.Tests.SceneView
{
    public class DetailsTests
    {
        [Fact]
        public void D5_HumanoidDetails_ShowBoneMapping_AndClickedBoneListsItsBodyPart()
        {
            var world = new World();
            var character = new Entity("Character");
            var humanoid = new HumanoidComponent();
            character.AddComponent(humanoid);
            var leftHand = new Entity("mixamorig:LeftHand");
            character.AddChild(leftHand);
            world.AddEntity(character);
            // Only the left hand is mapped, and it is mapped to a child of the character.
            humanoid.SetBoneEntity(HumanBodyBone.LeftHand, leftHand);

            var root = UnityHost.NewInactive("HumanoidComponentPanel");
            var cellPrefab = UnityHost.NewInactive("PropertyCell");
            cellPrefab.AddComponent<DetailsPropertyCell>();
            var components = root.AddComponent<StudioComponentManager>();
            UnityHost.SetField(components, "container", new GameObject("Bones").transform);
            UnityHost.SetField(components, "prefabSource", cellPrefab);

            var figure = UnityHost.NewInactive("Figure", root.transform).AddComponent<CharacterizationPanel>();
            // One mapped bone and one unmapped bone: the hand and the head.
            var handBone = AddBone(figure, HumanBodyBone.LeftHand);
            var headBone = AddBone(figure, HumanBodyBone.Head);
            var panel = root.AddComponent<HumanoidComponentPanel>();
            UnityHost.SetField(panel, "visualPanel", figure);
            UnityHost.SetField(panel, "studioComponentManager", components);
            figure.gameObject.SetActive(true);
            root.SetActive(true);

            // The panel gets its data from the exposed properties of the humanoid within this
            // world.
            panel.SetData(ExposedPropertyFactory.GetProperties(humanoid, world));
            Assert.True(handBone.isMapped);
            Assert.False(headBone.isMapped);
            // With only the hand mapped, the status reads Incomplete.
            Assert.Equal(HumanoidComponent.Status.Incomplete, panel.HumanoidStatusParameter);

            // Clicking with null event data lists the chain from the left shoulder down to the
            // hand. Entry 3, the hand itself, refers to the mapped child entity.
            handBone.OnPointerClick(null);
            Assert.Equal(new[] { "Left Shoulder", "Left Upper Arm", "Left Lower Arm", "Left Hand" }, panel.boneList.Select(d => d.FriendlyName).ToArray());
            Assert.Same(leftHand, ((ExposedEntityReference)panel.boneList[3]).entity);
        }

        /// <summary>
        /// The private bones list of CharacterizationPanel is reached through reflection. The
        /// bone's image field is given the Image component added just before.
        /// </summary>
        private static HumanoidBoneBehaviour AddBone(CharacterizationPanel figure, HumanBodyBone bone)
        {
            var go = new GameObject(bone.ToString());
            go.AddComponent<Image>();
            var behaviour = go.AddComponent<HumanoidBoneBehaviour>();
            behaviour.bone = bone;
            UnityHost.SetField(behaviour, "image", go.GetComponent<Image>());
            ((System.Collections.Generic.List<HumanoidBoneBehaviour>)typeof(CharacterizationPanel)
                .GetField("bones", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(figure)).Add(behaviour);
            return behaviour;
        }

        [Fact]
        public void D5_ComponentActions_AreParameterlessMethodsOfTheComponent_RunOnlyInTheActiveScene()
        {
            var actor = new Entity("Actor");
            var newton = new NewtonComponent();
            actor.AddComponent(newton);
            new World().AddEntity(actor);

            // Names are ComponentMethod's display names. Calibrate must be offered, while the
            // calibration-state setter and the live-clip getter must not.
            var names = ExposedMethodFactory.GetMethods(newton).Select(m => new ComponentMethod(m).Name).ToArray();
            Assert.Contains("Calibrate", names);
            Assert.DoesNotContain(names, n => n.Contains("Set Calibration State") || n.Contains("Get Live Clip"));

            var calibrate = new ComponentMethod(ExposedMethodFactory.GetMethods(newton).Single(m => m.Method.Name == nameof(NewtonComponent.Calibrate)));
            // The actor sits in a bare World rather than the active scene, so Calibrate cannot be
            // invoked and calling Invoke throws InvalidOperationException.
            Assert.False(calibrate.CanInvoke);
            Assert.Throws<InvalidOperationException>(() => calibrate.Invoke());
        }
    }
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class EntityDetailsTests
    {
        // D5: the details panel names the selected actor and lists its components, whose actions run in the opened scene.
        [Fact]
        public async System.Threading.Tasks.Task D5_EntityDetails_ListTheSelectedActorsComponents_WhoseActionsRunInTheScene()
        {
            await using var host = new Studio2.Tests.Actors.ActorSceneHost();
            await host.Start();
            // The prefab chain is cell prefab, then the entry's StudioComponentManager, then the
            // entry prefab, then SceneRightDetailsPanelManager, then EntityDetailsPanel. The
            // ActionDetails child has its own manager that uses the same cell prefab.
            var root = UnityHost.NewInactive("EntityDetails");
            var cellPrefab = UnityHost.NewInactive("PropertyCell");
            cellPrefab.AddComponent<DetailsPropertyCell>();
            var entryPrefab = UnityHost.NewInactive("ComponentEntry");
            var cells = entryPrefab.AddComponent<StudioComponentManager>();
            UnityHost.SetField(cells, "prefabSource", cellPrefab);
            UnityHost.SetField(entryPrefab.AddComponent<DetailsEntityComponentViewEntry>(), "studioComponentManager", cells);
            var list = root.AddComponent<SceneRightDetailsPanelManager>();
            UnityHost.SetField(list, "prefabSource", entryPrefab);
            UnityHost.SetField(root.AddComponent<EntityDetailsPanel>(), "sceneRightDetailsPanelManager", list);
            var action = UnityHost.NewInactive("ActionDetails", root.transform);
            UnityHost.SetField(action.AddComponent<StudioComponentManager>(), "prefabSource", cellPrefab);
            UnityHost.SetField(action.AddComponent<ActionDetailsPanel>(), "studioComponentManager", action.GetComponent<StudioComponentManager>());
            action.SetActive(true);
            root.SetActive(true);
            try
            {
                var scene = host.OpenScene("D5 details");
                var actor = EntityFactory.CreateEntityWithActorProfile();
                await scene.CreateSceneElement(actor);
                // A frame of 0.02 seconds lets the outliner pick up the new actor before it is
                // selected.
                UnityPlayerLoop.RunFrame(0.02f);

                Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance.SelectSceneItem(actor);
                UnityPlayerLoop.RunFrame(0.02f);   // the rows follow on the main thread
                var panel = root.GetComponent<EntityDetailsPanel>();
                var entries = root.GetComponentsInChildren<DetailsEntityComponentViewEntry>(true);
                Assert.Equal("Actor", panel.Name);
                // One entry per component of the actor.
                Assert.Equal(actor.components.Count, entries.Length);
                // Unlike in the bare-world test above, Calibrate can run here because the actor
                // belongs to the opened scene.
                Assert.True(entries.Single(e => e.value is NewtonComponent).ComponentMethods.Single(m => m.Name == "Calibrate").CanInvoke);

                Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance.ClearSceneItemSelection();
                UnityPlayerLoop.RunFrame(0.02f);
                // With nothing selected, the panel shows its placeholder name and drops every
                // entry.
                Assert.Equal("No entity selected", panel.Name);
                Assert.Empty(root.GetComponentsInChildren<DetailsEntityComponentViewEntry>(true));

                // a live input selected in the outliner: the action details list its live action's properties
                var suit = new Entity("Suit");
                suit.AddComponent(new SmartsuitProComponent("SP-5"));
                scene.world.AddEntity(suit);
                scene.world.animation.sceneLiveActions.Add(new BodyCaptureLiveAction("Suit", "SP-5", suit));
                var presenter = Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance;
                // Selection uses the outliner's own UILiveInput for the suit, so the test waits
                // until exactly one exists.
                await SceneOutlinerHost.RunFramesUntil(() => presenter.LiveInputHandler.GetUILiveInputsInScene().Count == 1);
                presenter.SelectSceneItem(presenter.LiveInputHandler.GetUILiveInputsInScene()[0]);
                UnityPlayerLoop.RunFrame(0.02f);
                // The action details show the live action's Device ID property and the live
                // input's name.
                Assert.Contains("Device ID", action.GetComponentsInChildren<DetailsPropertyCell>(true).Select(c => c.Name));
                Assert.Equal("Suit", action.GetComponent<ActionDetailsPanel>().ActionName);
            }
            finally
            {
                // Destroying the root also removes the ActionDetails child built under it.
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
