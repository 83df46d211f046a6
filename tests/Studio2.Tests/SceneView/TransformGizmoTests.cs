/*
 * Runs the move-tool path end to end through a scene opened by ActorSceneHost, the outliner
 * presenter's selection, TransformGizmoController and TransformGizmoBehaviour. The gizmo, its
 * translate child and the controller are built inactive and wired through private fields before
 * the controller is activated. The tool state is set to Position before the outliner item is
 * selected. The test then drags the X handle, checks the actor and gizmo positions, undoes and
 * clears the selection; the finally block restores the tool state and destroys the objects it
 * created.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Pipeline;
using EntityTypes.Enums;
using Studio2.Scripts.Controllers.TransformGizmo;
using Studio2.Tests.Actors;
using Studio2.Tests.Capture;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;
using AxisEnum = Studio2.Scripts.Controllers.TransformGizmo.TransformGizmoActionAxis.TransformGizmoActionAxisEnum;
using Object = UnityEngine.Object;

namespace Studio2.Tests.SceneView
{
    /// <summary>
    /// Being in the team backend collection, this class runs one test at a time with the other
    /// classes in that collection.
    /// </summary>
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class TransformGizmoTests
    {
        // D6: with the move tool chosen, selecting an actor shows the gizmo (and deselecting hides it); dragging the gizmo's X handle moves the selected actor along X only; the gizmo
        // follows the actor, and the drag's end is one undoable step.
        [Fact]
        public async Task D6_DraggingTheMoveGizmoMovesTheSelectedActorAlongTheHandlesAxis()
        {
            await using var host = new ActorSceneHost();
            await host.Start();
            var icons = new GameObject("StudioIconManager").AddComponent<StudioIconManager>();
            StudioIconManager.Config.SceneEntryTypes[SceneElementType.Actor] = null;
            var outliner = new OutlinerList();
            var outlinerPresenter = new SceneOutlinerPresenter(outliner);
            var camera = new GameObject("GizmoCamera");
            camera.AddComponent<GizmoCameraBehaviour>();
            camera.transform.position = new Vector3(0, 1, -5);
            var gizmoObject = UnityHost.NewInactive("TransformGizmo");
            var gizmo = gizmoObject.AddComponent<TransformGizmoBehaviour>();
            UnityHost.SetField(gizmo, "_translateGizmo", UnityHost.NewInactive("Translate", gizmoObject.transform));
            var controllerObject = UnityHost.NewInactive("TransformGizmoController");
            UnityHost.SetField(controllerObject.AddComponent<TransformGizmoController>(), "transformGizmoBehaviour", gizmo);
            controllerObject.SetActive(true);

            var scene = host.OpenScene("D6");
            var actor = EntityFactory.CreateEntityWithActorProfile();
            await scene.CreateSceneElement(actor);
            // One frame runs after the actor is created and before the outliner is read; the
            // outliner must then hold exactly one item.
            UnityPlayerLoop.RunFrame(0.02f);
            StudioUIManager.config.transformControllerState.Value = TransformControllerState.Position;
            outlinerPresenter.SelectSceneOutlinerItem(Assert.Single(outliner.Items));   // the move tool was chosen before
            try
            {
                Assert.True(gizmoObject.activeSelf);
                Assert.True(gizmo.TranslateGizmo.activeSelf);
                // Both drags carry Y and Z parts (3, then 1) that the X handle must drop: the
                // actor ends at (0.75, 0, 0), the sum of the two X parts only.
                gizmo.Drag(AxisEnum.TRANSLATE_X, new Vector3(0.5f, 3f, 0f));
                gizmo.Drag(AxisEnum.TRANSLATE_X, new Vector3(0.25f, 0f, 1f));
                gizmo.EndDrag(AxisEnum.TRANSLATE_X);

                Assert.Equal(new System.Numerics.Vector3(0.75f, 0f, 0f), actor.transform.position);
                Assert.Equal(0.75f, gizmo.transform.position.x, 3);
                // A single Undo must bring the actor back to the origin, so the drags and their
                // end were recorded as one step.
                Assert.True(scene.Undo());
                Assert.Equal(System.Numerics.Vector3.Zero, actor.transform.position);
                ScenePresenter.instance.ClearSceneItemSelection();
                Assert.False(gizmoObject.activeSelf);
            }
            finally
            {
                // The tool state lives in the static UI config, so it is put back to Select even
                // when an assertion fails.
                StudioUIManager.config.transformControllerState.Value = TransformControllerState.Select;
                Object.DestroyImmediate(controllerObject);
                Object.DestroyImmediate(gizmoObject);
                Object.DestroyImmediate(camera);
                Object.DestroyImmediate(icons.gameObject);
            }
        }
    }
}
