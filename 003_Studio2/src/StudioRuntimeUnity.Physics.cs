using UnityEngine;

/// <summary>The runtime's part in physics: moved transforms are synced to physics once, in the next frame.</summary>
public partial class StudioRuntimeUnity
{
    private static bool s_physicsSyncTransformsRequested;

    /// <summary>Asks for the physics to take the moved transforms into account in the next Update (once, however often asked).</summary>
    public static void RequestPhysicsSyncTransformsInNextUpdate()
    {
        s_physicsSyncTransformsRequested = true;
    }

    private void Update()
    {
        if (!s_physicsSyncTransformsRequested)
        {
            return;
        }
        s_physicsSyncTransformsRequested = false;
        Physics.SyncTransforms();
    }
}
