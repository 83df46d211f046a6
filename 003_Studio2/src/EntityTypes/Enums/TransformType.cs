/*
 * Names the part of a transform: position, rotation or scale.
 */
namespace EntityTypes.Enums
{
    public enum TransformType
    {
        Position,
        Rotation,
        Scale
    }
}
