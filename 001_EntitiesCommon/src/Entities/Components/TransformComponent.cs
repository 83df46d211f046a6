/*
 * Holds an entity's local position, rotation and scale as opted-in JSON fields, and works out
 * world-space values by walking up through the parent entity's transform. Position and scale
 * setters go through the base class's SetValue. The rotation setter raises two notifications, one
 * for the quaternion and one for the Euler view derived from it. The world setters invert the
 * parent's world transform so that only local values are ever stored. The static Euler helpers
 * convert between degrees and quaternions in the same axis order, so they round-trip with each
 * other.
 */
using System;
using System.Numerics;
using Newtonsoft.Json;

namespace Entities.Components
{
    /// <summary>Place of an entity relative to its parent (local) and in the world. Euler angles are in degrees, applied Z, X, then Y.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TransformComponent : EntityComponent
    {
        [JsonProperty("localPosition")]
        private Vector3 _localPosition;

        [JsonProperty("localRotation")]
        private Quaternion _localRotation = Quaternion.Identity;

        [JsonProperty("localScale")]
        private Vector3 _localScale = Vector3.One;

        public Vector3 localPosition
        {
            get => _localPosition;
            set => SetValue(ref _localPosition, value);
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set
            {
                // Quaternion equality compares components, so q and -q count as different even
                // though they are the same rotation.
                if (_localRotation == value)
                    return;

                _localRotation = value;
                NotifyChanged(nameof(localRotation), value);
                // The Euler view has no field of its own, so it is reported separately for
                // listeners bound to it.
                NotifyChanged(nameof(localRotationEuler), localRotationEuler);
            }
        }

        public Vector3 localRotationEuler
        {
            get => ToEuler(_localRotation);
            set => localRotation = FromEuler(value);
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => SetValue(ref _localScale, value);
        }

        /// <summary>
        /// Null when there is no entity, no parent or no parent transform; every world property
        /// then falls back to the local value.
        /// </summary>
        private TransformComponent parentTransform => entity?.parent?.transform;

        /// <summary>
        /// This recurses to the root. The parent's world rotation is multiplied on the left, so it
        /// acts after the local rotation.
        /// </summary>
        public Quaternion rotation => parentTransform == null ? _localRotation : parentTransform.rotation * _localRotation;

        /// <summary>
        /// Only the parent's own localScale scales the offset. Example: a parent at (10,0,0) with
        /// no rotation and scale 2, and a local (1,0,0), gives (12,0,0).
        /// </summary>
        public Vector3 position => parentTransform == null
            ? _localPosition
            : parentTransform.position + Vector3.Transform(_localPosition * parentTransform.localScale, parentTransform.rotation);

        /// <summary>
        /// These are the world X, Y and Z unit axes turned by the world rotation; forward is +Z.
        /// </summary>
        public Vector3 right => Vector3.Transform(Vector3.UnitX, rotation);
        public Vector3 up => Vector3.Transform(Vector3.UnitY, rotation);
        public Vector3 forward => Vector3.Transform(Vector3.UnitZ, rotation);

        public void SetLocalPosition(Vector3 value) => localPosition = value;

        public void SetLocalRotationEuler(Vector3 eulerDegrees) => localRotationEuler = eulerDegrees;

        public void SetWorldPosition(Vector3 worldPosition)
        {
            if (parentTransform == null)
            {
                localPosition = worldPosition;
                return;
            }

            // Undoes the position formula: subtract, un-rotate, then divide by scale
            // component-wise. From the example above, (12,0,0) gives relative (2,0,0) and local
            // (1,0,0). A zero scale component makes that coordinate infinite or NaN.
            var relative = Vector3.Transform(worldPosition - parentTransform.position, Quaternion.Inverse(parentTransform.rotation));
            localPosition = relative / parentTransform.localScale;
        }

        public void SetWorldRotation(Quaternion worldRotation)
        {
            // Left-multiplying by the inverse parent rotation cancels the composition done in
            // rotation.
            localRotation = parentTransform == null ? worldRotation : Quaternion.Inverse(parentTransform.rotation) * worldRotation;
        }

        /// <summary>Turns the entity about the vertical axis so that its forward points at the target.</summary>
        public void LookAt(TransformComponent target)
        {
            var direction = target.position - position;
            // Flattening Y keeps the turn to yaw only. A target straight above, straight below or
            // at the same spot leaves the rotation unchanged.
            direction.Y = 0;
            if (direction.LengthSquared() < 1e-8f)
                return;

            // Atan2(X, Z) measures yaw from +Z toward +X. Direction (1,0,0) gives 90°, which turns
            // +Z onto +X.
            SetWorldRotation(Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathF.Atan2(direction.X, direction.Z)));
        }

        public static Quaternion FromEuler(Vector3 eulerDegrees)
        {
            const float toRadians = MathF.PI / 180f;
            // Roll about Z is applied first, then pitch about X, then yaw about Y; input X is
            // pitch, Y is yaw and Z is roll.
            return Quaternion.CreateFromYawPitchRoll(eulerDegrees.Y * toRadians, eulerDegrees.X * toRadians, eulerDegrees.Z * toRadians);
        }

        public static Vector3 ToEuler(Quaternion q)
        {
            const float toDegrees = 180f / MathF.PI;
            var sinPitch = 2f * (q.W * q.X - q.Y * q.Z);
            // At or past ±1 (gimbal lock or rounding) pitch is pinned to ±90° instead of letting
            // Asin return NaN. There, yaw and roll cannot be told apart.
            float pitch = MathF.Abs(sinPitch) >= 1f ? MathF.CopySign(MathF.PI / 2f, sinPitch) : MathF.Asin(sinPitch);
            float yaw = MathF.Atan2(2f * (q.W * q.Y + q.X * q.Z), 1f - 2f * (q.X * q.X + q.Y * q.Y));
            float roll = MathF.Atan2(2f * (q.W * q.Z + q.X * q.Y), 1f - 2f * (q.X * q.X + q.Z * q.Z));
            // The order matches FromEuler. Atan2 returns angles in (-180°, 180°], so yaw 270 comes
            // back as -90.
            return new Vector3(pitch * toDegrees, yaw * toDegrees, roll * toDegrees);
        }
    }
}
