using System.Numerics;

namespace Entities.Components
{
    /// <summary>Colour conversions between the entity model and Unity, and saved entity transforms.</summary>
    public static class EntityHelper
    {
        public static UnityEngine.Color ConvertToUnity(this EntityTypes.Color.Color color) => new UnityEngine.Color(color.r, color.g, color.b, color.a);

        public static EntityTypes.Color.Color ConvertToEntity(this UnityEngine.Color color) => new EntityTypes.Color.Color(color.r, color.g, color.b, color.a);

        /// <summary>An entity's world position and rotation at the time it was taken.</summary>
        public readonly struct EntityTransform
        {
            public EntityTransform(Entity entity)
            {
                Position = entity.transform.position;
                Rotation = entity.transform.rotation;
            }

            public Vector3 Position { get; }
            public Quaternion Rotation { get; }
        }
    }
}
