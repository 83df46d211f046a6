using Entities.Components;

/// <summary>
/// Conversions between the entity model's maths types (System.Numerics) and Unity's. Both are Y-up with the same
/// axes; Euler angles are degrees applied Z, X, then Y in both.
/// </summary>
public static class EntityUnityConversions
{
    public static UnityEngine.Vector3 ConvertToUnity(this System.Numerics.Vector3 v) => new UnityEngine.Vector3(v.X, v.Y, v.Z);

    public static System.Numerics.Vector3 ConvertToEntity(this UnityEngine.Vector3 v) => new System.Numerics.Vector3(v.x, v.y, v.z);

    public static UnityEngine.Quaternion ConvertToUnity(this System.Numerics.Quaternion q) => new UnityEngine.Quaternion(q.X, q.Y, q.Z, q.W);

    public static System.Numerics.Quaternion ConvertToEntity(this UnityEngine.Quaternion q) => new System.Numerics.Quaternion(q.x, q.y, q.z, q.w);

    /// <summary>Entity Euler angles (degrees) to a Unity rotation.</summary>
    public static UnityEngine.Quaternion ConvertToUnityEuler(this System.Numerics.Vector3 eulerDegrees) =>
        TransformComponent.FromEuler(eulerDegrees).ConvertToUnity();

    /// <summary>A Unity rotation to entity Euler angles (degrees).</summary>
    public static System.Numerics.Vector3 ConvertToEntityEuler(this UnityEngine.Quaternion rotation) =>
        TransformComponent.ToEuler(rotation.ConvertToEntity());
}
