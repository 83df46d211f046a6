using UnityEngine;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
    /// <summary>
    /// One grabbable handle of the transform gizmo and the axis (or plane) it moves, turns or scales along.
    /// </summary>
    public class TransformGizmoActionAxis : MonoBehaviour
    {
        public enum TransformGizmoActionAxisEnum
        {
            TRANSLATE_X,
            TRANSLATE_Y,
            TRANSLATE_Z,
            TRANSLATE_XY,
            TRANSLATE_XZ,
            TRANSLATE_YZ,
            TRANSLATE_XYZ,
            ROTATE_X,
            ROTATE_Y,
            ROTATE_Z,
            ROTATE_XYZ,
            SCALE_X,
            SCALE_Y,
            SCALE_Z,
            SCALE_XYZ
        }

        [SerializeField] private TransformGizmoActionAxisEnum _axis;

        public TransformGizmoActionAxisEnum Axis => _axis;
    }
}
