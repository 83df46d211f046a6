using Entities.Animation.Layers;
using Entities.Components.Locomotion;
using StudioCore;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter
{
    /// <summary>Draws a mark in the 3D view under each foot of a layer's actor while that foot is planted (locked).</summary>
    public class LayerLocomotionFootGizmosDrawer
    {
        private const float MarkHeight = 0.05f;

        private readonly BipedGaitContainerComponent _gait;

        public LayerLocomotionFootGizmosDrawer(BipedGaitContainerComponent gait)
        {
            _gait = gait;
        }

        // The gizmo line's id: one per drawer and foot.
        private string GetGizmoId(bool isLeftFoot) => $"foot_lock_{GetHashCode()}_{(isLeftFoot ? "left" : "right")}";

        public void DrawLocomotionFootGizmo(bool isLeftFoot, Color color)
        {
            if (_gait == null || !_gait.TryGetFootContact(GetFootBoneName(isLeftFoot), Time.time, out var contact))
            {
                return;
            }

            var from = contact.ConvertToUnity();
            GizmoDrawer.DrawLine(GetGizmoId(isLeftFoot), from, from + new Vector3(0f, MarkHeight, 0f), 1f, color);
        }

        protected virtual string GetFootBoneName(bool isLeftFoot) => isLeftFoot ? BaseLayer.LeftFoot : BaseLayer.RightFoot;
    }
}
