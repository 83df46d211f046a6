// Stand-in for Unity's UnityEngine.Physics (PhysicsModule): the headless stand-in has no physics scene, so syncing
// transforms to it has nothing to do.
namespace UnityEngine
{
    public static partial class Physics
    {
        public static void SyncTransforms()
        {
        }
    }
}
