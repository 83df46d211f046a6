/*
 * Wraps one entity, one part of its transform and the scene for editing. GetValue reads the live
 * value and UpdateValue writes straight through while the handle is available. SaveValue sends the
 * scene a change from the baseline to the current value: the baseline is the value read at
 * construction or at the last save. Any number of updates between two saves therefore become one
 * step. After ClearAllValues the handle is no longer available and reads zero.
 */
using System.Numerics;
using Entities;
using EntityTypes.Enums;
using StudioRuntimes;

namespace Studio2.Scripts.Utilities
{
    /// <summary>
    /// A handle on one part of an entity's transform (world position, rotation as Euler degrees, or scale) for the
    /// transform fields and gizmos: updates show at once, saving makes one undoable step of the scene.
    /// </summary>
    public class UIEntityTransform
    {
        private IStudioScene _scene;
        /// <summary>
        /// The old side of the next change command sent by SaveValue.
        /// </summary>
        private Vector3 _savedValue;

        public UIEntityTransform()
        {
        }

        public UIEntityTransform(TransformType type, Entity entity, IStudioScene scene)
        {
            Type = type;
            Entity = entity;
            _scene = scene;
            _savedValue = GetValue();
        }

        public TransformType Type { get; }

        public Entity Entity { get; private set; }

        public bool IsAvailable => Entity?.world != null && _scene != null;

        public Vector3 GetValue()
        {
            if (Entity == null)
                return Vector3.Zero;

            // Rotation and scale are read in local space, and any type other than Position or
            // Rotation reads scale.
            return Type switch
            {
                TransformType.Position => Entity.transform.position,
                TransformType.Rotation => Entity.transform.localRotationEuler,
                _ => Entity.transform.localScale
            };
        }

        public void UpdateValue(Vector3 value)
        {
            if (IsAvailable)
                StudioScene.ApplyTransformValue(Entity.transform, Type, value);
        }

        public void SaveValue()
        {
            if (!IsAvailable)
                return;

            var value = GetValue();
            _scene.TransformChangeCommand(Entity, Type, _savedValue, value);
            // Moving the baseline makes the next save start from here. A drag from 0 to 5, saved,
            // then on to 8, saved, gives the two steps 0→5 and 5→8.
            _savedValue = value;
        }

        public void ClearAllValues()
        {
            Entity = null;
            _scene = null;
            _savedValue = Vector3.Zero;
        }

        public override bool Equals(object obj) =>
            obj is UIEntityTransform other && other.Type == Type && other.Entity == Entity && other._scene == _scene;

        public override int GetHashCode() => (Type, Entity?.guid).GetHashCode();
    }
}
