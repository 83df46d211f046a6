using UnityEngine;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
    /// <summary>
    /// Marks the camera that draws the transform gizmo over the 3D view, keeping it where the view's camera is.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class GizmoCameraBehaviour : MonoBehaviour
    {
        [SerializeField] private Camera _viewCamera;

        private void LateUpdate()
        {
            if (_viewCamera == null)
                return;
            transform.position = _viewCamera.transform.position;
            transform.rotation = _viewCamera.transform.rotation;
        }
    }
}
