/*
 * Exercises the 3D scene view, the transform gizmo's drag events, the coil inner-sphere logic and
 * the outliner's section mapping. The scene is opened through StudioSceneManager in a fresh temp
 * folder. OpenScene builds one fixture: two actors that each carry a Hips child, a humanoid
 * character, a Coil Pro, and a suit whose BodyCaptureLiveAction is registered on the scene's live
 * actions. The view test drives EntityVisualizer through load, selection, recording visibility,
 * coil visualization, entity removal and unload in that order, and each step asserts on the state
 * the previous one left.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Controllers.TransformGizmo;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.UI.ColorManagement;
using StudioCore;
using EntityTypes.Enums;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;
using Xunit;
using AxisEnum = Studio2.Scripts.Controllers.TransformGizmo.TransformGizmoActionAxis.TransformGizmoActionAxisEnum;

namespace Studio2.Tests.SceneView
{
    public class SceneViewTests
    {
        /// <summary>
        /// Holds what OpenScene returns, so a test can reach each entity and the suit's live action
        /// directly.
        /// </summary>
        private sealed class SceneWithEverything
        {
            public IStudioScene Scene;
            public Entity ActorA, ActorB, Character, Coil, Suit;
            public BodyCaptureLiveAction SuitAction;
        }

        /// <summary>Opens a scene through the scene manager with two actors, a character, a Coil Pro and a live suit.</summary>
        private static SceneWithEverything OpenScene()
        {
            // The folder name carries a new GUID, so each call works in its own folder under the
            // temp path.
            var manager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-sceneview-" + Guid.NewGuid()));
            // The scene id is made unique the same way, while the project id and display name are
            // fixed.
            var s = new SceneWithEverything { Scene = manager.OpenScene(new SceneId("scene-" + Guid.NewGuid()), new ProjectId("project-d"), "Scene view") };
            s.ActorA = AddActor(s.Scene, "Actor A");
            s.ActorB = AddActor(s.Scene, "Actor B");
            s.Character = new Entity("Character");
            s.Character.AddComponent(new HumanoidComponent());
            s.Character.AddComponent(new AnimatableComponent());
            s.Scene.world.AddEntity(s.Character);
            s.Coil = new Entity("Coil Pro");
            s.Coil.AddComponent(new CoilProComponent("CP-1"));
            s.Scene.world.AddEntity(s.Coil);
            s.Suit = new Entity("Suit");
            s.Suit.AddComponent(new SmartsuitProComponent("SP-1"));
            s.Scene.world.AddEntity(s.Suit);
            // The live action is bound to the suit entity and to SP-1, the same id given to its
            // SmartsuitProComponent above.
            s.SuitAction = new BodyCaptureLiveAction("Suit", "SP-1", s.Suit);
            s.Scene.world.animation.sceneLiveActions.Add(s.SuitAction);
            return s;
        }

        /// <summary>
        /// Builds an actor with a single Hips child. The view test picks that child to check that
        /// selecting a bone selects its root actor.
        /// </summary>
        private static Entity AddActor(IStudioScene scene, string name)
        {
            var actor = new Entity(name);
            actor.AddComponent(new NewtonComponent());
            actor.AddComponent(new AnimatableComponent());
            actor.AddChild(new Entity("Hips"));
            scene.world.AddEntity(actor);
            return actor;
        }

        [Fact]
        public void D1_3DView_LoadsOpenedScene_SelectsRootOfPickedBone_AndRecordingShowsOnlyRecordedActors()
        {
            var s = OpenScene();
            // The root is created inactive, so the colour manager's config and the coil prefabs
            // below are in place before the object is activated.
            var root = Studio2.Tests.UI.UnityHost.NewInactive("Entities3DView");
            var theme = new ColorTheme();
            // SignalSuccessPrimary is set to green so that the connected coil's disc colour can be
            // checked further down.
            theme.uiColors[UIColorTags.SignalSuccessPrimary] = Color.green;
            Studio2.Tests.UI.UnityHost.SetField(root.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme });
            var visualizer = Studio2.Tests.Actors.ActorSceneHost.WithCoilPrefabs(root.AddComponent<EntityVisualizer>());
            root.SetActive(true);
            // Activating the root is expected to register this visualizer as the singleton
            // instance.
            Assert.Same(visualizer, EntityVisualizer.Instance);

            visualizer.LoadScene(s.Scene);
            // Every one of the five entities must have a visual; the entity's name is the failure
            // message.
            foreach (var entity in new[] { s.ActorA, s.ActorB, s.Character, s.Coil, s.Suit })
                Assert.True(visualizer.TryGetVisualizedEntity(entity, out _), entity.name);

            // Selecting actor B's first child, its Hips, must resolve to actor B itself and mark
            // actor B's visual as selected.
            visualizer.SelectEntity(s.ActorB.children[0]);
            Assert.Same(s.ActorB, visualizer.SelectedEntity);
            visualizer.TryGetVisualizedEntity(s.ActorB, out var actorB);
            Assert.True(actorB.IsSelected);

            // Only actor A is passed as recorded: actor B and the character are then expected
            // hidden by the mode, while actor A and the coil stay visible.
            visualizer.SetRecordingVisibility(true, new[] { s.ActorA });
            visualizer.TryGetVisualizedEntity(s.ActorA, out var actorA);
            visualizer.TryGetVisualizedEntity(s.Character, out var character);
            visualizer.TryGetVisualizedEntity(s.Coil, out var coil);
            Assert.False(actorA.IsHiddenByMode);
            Assert.True(actorB.IsHiddenByMode);
            Assert.True(character.IsHiddenByMode);
            Assert.False(coil.IsHiddenByMode);

            // the coil's visual holds its visualization: the floor disc under the coil, the height line down to it, coloured when connected
            s.Coil.transform.localPosition = new System.Numerics.Vector3(1f, 2f, 3f);
            // The coil sits at (1, 2, 3). After it is marked connected and one 0.02 s frame runs,
            // the disc must be at (1, 0, 3), under the coil with y at zero, and the height line
            // must start at the coil's own position.
            visualizer.SetCoilConnectionStatus(s.Coil, true);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.NotNull(coil.GetComponent<CoilProVisualization>());
            // The disc is found by its cloned prefab name among the root's direct children; Single
            // fails if the disc is missing or doubled.
            var disc = root.transform.Cast<Transform>().Single(t => t.name == "coilFloorGradientPrefab(Clone)");
            Assert.Equal(new Vector3(1f, 0f, 3f), disc.position);
            Assert.Equal(new Vector3(1f, 2f, 3f), GizmoDrawer.Lines["coil_height_indicator_line"].From);
            // The disc's material colour must be the green put into the theme at the start.
            Assert.Equal(Color.green, disc.GetComponent<MeshRenderer>().material.GetColor("_Color"));
            // While recording mode is on, actor B's visibility state is expected to be locked.
            Assert.False(visualizer.CanSetVisibilityState(s.ActorB));

            // Leaving recording mode, with no list of recorded actors, must unhide actor B.
            visualizer.SetRecordingVisibility(false, null);
            Assert.False(actorB.IsHiddenByMode);

            var removed = s.ActorA;
            // The world loses the entity first and the visualizer is told afterwards; the entity's
            // visual must then be gone.
            s.Scene.world.RootEntities.Remove(removed);
            visualizer.OnEntityRemoved(removed);
            Assert.False(visualizer.TryGetVisualizedEntity(removed, out _));
            // Unloading must drop the remaining visuals. The root is then destroyed, so this
            // singleton does not outlive the test.
            visualizer.UnloadScene();
            Assert.False(visualizer.TryGetVisualizedEntity(s.ActorB, out _));
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public void D6_GizmoDrag_RaisesAxisOffsets_OnlyForAMovablePosition_EndGivesWholeDrag()
        {
            var s = OpenScene();
            var gizmo = new GameObject("Transform gizmo").AddComponent<TransformGizmoBehaviour>();
            var moves = new System.Collections.Generic.List<(UnityEngine.Vector3, AxisEnum)>();
            (UnityEngine.Vector3 offset, AxisEnum axis)? ended = null;
            // Every translate event is collected, but only the last end-drag event is kept.
            gizmo.gizmoTranslateEvent.AddListener((d, a) => moves.Add((d, a)));
            gizmo.gizmoEndDragEvent.AddListener((d, a) => ended = (d, a));

            gizmo.SetShowGizmos(true);
            // A default UIEntityTransform names no entity, and the drag that follows must raise no
            // translate event.
            gizmo.SetAllowedTranslateAxes(new UIEntityTransform());
            gizmo.Drag(AxisEnum.TRANSLATE_X, new UnityEngine.Vector3(1, 0, 0));
            Assert.Empty(moves);

            // A position transform of actor A enables the axes, so the next drags are expected to
            // raise events.
            gizmo.SetAllowedTranslateAxes(new UIEntityTransform(TransformType.Position, s.ActorA, s.Scene));
            gizmo.Drag(AxisEnum.TRANSLATE_X, new UnityEngine.Vector3(0.5f, 0, 0));
            gizmo.Drag(AxisEnum.TRANSLATE_X, new UnityEngine.Vector3(0.25f, 0, 0));
            gizmo.EndDrag(AxisEnum.TRANSLATE_X);

            // Two X drags of 0.5 and 0.25 give two translate events, and the end event reports
            // their sum, 0.5 + 0.25 = 0.75, to three decimals.
            Assert.Equal(2, moves.Count);
            Assert.Equal(AxisEnum.TRANSLATE_X, moves[0].Item2);
            Assert.Equal(0.75f, ended.Value.offset.x, 3);

            // Once the gizmos are hidden, a drag must raise nothing, so the count stays at 2.
            gizmo.SetShowGizmos(false);
            gizmo.Drag(AxisEnum.TRANSLATE_X, new UnityEngine.Vector3(1, 0, 0));
            Assert.Equal(2, moves.Count);
        }

        [Fact]
        public void D6_CoilInnerSphere_HiddenWhenFar_FadesInNearLimit_SaturatedInsideMinimumRange()
        {
            float fade = -1f;
            bool enabled = false, saturated = false;
            // The three callbacks write the fade value, the enabled flag and the saturated flag
            // into locals, so each call's effect is read back from them.
            var logic = new InnerCoilSphereLogic(0.3f, 0.5f, 0.1f, f => fade = f, e => enabled = e, x => saturated = x);

            // A distance of float.MaxValue must disable the sphere and set the fade to zero.
            logic.ApplyMinimumDistanceToShader(float.MaxValue);
            Assert.False(enabled);
            Assert.Equal(0f, fade);

            // At 0.45 the sphere is expected enabled but not saturated, with fade 0.5; at 0.2 it
            // must be saturated, with full fade 1.
            logic.ApplyMinimumDistanceToShader(0.45f);
            Assert.True(enabled);
            Assert.False(saturated);
            Assert.Equal(0.5f, fade, 3);

            logic.ApplyMinimumDistanceToShader(0.2f);
            Assert.True(saturated);
            Assert.Equal(1f, fade, 3);

            // Forcing the hide must clear both flags, whatever distance was applied last.
            logic.ForceHideInnerSphere();
            Assert.False(enabled);
            Assert.False(saturated);
        }
        [Fact]
        public void OutlinerSections_ClipsAndFoldersShareTheirSection_EachOtherKindHasItsOwn()
        {
            // Clip and Folder must map to the same section. Each of the six kinds listed must map
            // to a different one, and NotDefined must throw.
            Assert.Equal(SceneElementType.Clip.GetCollapsibleSection(), SceneElementType.Folder.GetCollapsibleSection());
            var kinds = new[] { SceneElementType.Actor, SceneElementType.Character, SceneElementType.Clip, SceneElementType.LiveInput,
                                SceneElementType.CoilPro, SceneElementType.GenericEntity };
            Assert.Equal(kinds.Length, kinds.Select(x => x.GetCollapsibleSection()).Distinct().Count());
            Assert.Throws<ArgumentOutOfRangeException>(() => SceneElementType.NotDefined.GetCollapsibleSection());
        }
    }
}
