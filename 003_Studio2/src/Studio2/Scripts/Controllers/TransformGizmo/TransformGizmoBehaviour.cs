using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;
using AxisEnum = Studio2.Scripts.Controllers.TransformGizmo.TransformGizmoActionAxis.TransformGizmoActionAxisEnum;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
    /// <summary>
    /// The transform gizmo in the 3D view: translate, rotate and scale handles; dragging a handle raises the offset along its axis,
    /// releasing it raises the end of the drag.
    /// </summary>
    public class TransformGizmoBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _translateGizmo;
        [SerializeField] private GameObject _rotateGizmo;
        [SerializeField] private GameObject _scaleGizmo;

        public readonly UnityEvent<Vector3, AxisEnum> gizmoTranslateEvent = new UnityEvent<Vector3, AxisEnum>();
        public readonly UnityEvent<float, AxisEnum> gizmoRotateEvent = new UnityEvent<float, AxisEnum>();
        public readonly UnityEvent<Vector3, AxisEnum> gizmoScaleEvent = new UnityEvent<Vector3, AxisEnum>();
        public readonly UnityEvent<Vector3, AxisEnum> gizmoEndDragEvent = new UnityEvent<Vector3, AxisEnum>();

        public GameObject TranslateGizmo => _translateGizmo;
        public GameObject RotateGizmo => _rotateGizmo;
        public GameObject ScaleGizmo => _scaleGizmo;
        public Camera GizmoCamera { get; private set; }
        public bool ShowGizmos { get; private set; }
        public bool CanTranslate { get; private set; }

        private Vector3 _dragOffset;

        public void Init(Camera gizmoCamera)
        {
            GizmoCamera = gizmoCamera;
        }

        public void SetShowGizmos(bool showGizmos)
        {
            ShowGizmos = showGizmos;
            gameObject.SetActive(showGizmos);
        }

        /// <summary>Translation is offered only for a position the selected item lets the user change.</summary>
        public void SetAllowedTranslateAxes(UIEntityTransform positionHandle)
        {
            CanTranslate = positionHandle != null && positionHandle.IsAvailable;
        }

        /// <summary>A drag step of a handle: world-space movement of the pointer (for rotation, x is the angle in degrees).</summary>
        public void Drag(AxisEnum axis, Vector3 delta)
        {
            if (!ShowGizmos)
                return;
            string name = axis.ToString();
            if (name.StartsWith("TRANSLATE"))
            {
                if (!CanTranslate)
                    return;
                gizmoTranslateEvent.Invoke(delta, axis);
            }
            else if (name.StartsWith("ROTATE"))
                gizmoRotateEvent.Invoke(delta.x, axis);
            else
                gizmoScaleEvent.Invoke(delta, axis);
            _dragOffset += delta;
        }

        /// <summary>The handle is released: the whole drag's offset.</summary>
        public void EndDrag(AxisEnum axis)
        {
            Vector3 offset = _dragOffset;
            _dragOffset = Vector3.zero;
            if (ShowGizmos)
                gizmoEndDragEvent.Invoke(offset, axis);
        }
    }
}
