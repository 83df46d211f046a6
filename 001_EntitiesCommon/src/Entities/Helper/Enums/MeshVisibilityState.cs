/*
 * Names what of a model is drawn: mesh, skeleton, or both.
 */
namespace Entities.Helper.Enums
{
    public enum MeshVisibilityState
    {
        Mesh,
        Skeleton,
        MeshAndSkeleton
    }
}
