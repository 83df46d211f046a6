using System.IO;
using System.Threading.Tasks;
using GarmeDor.models;

/// <summary>Whether a dashboard scene can be opened without the backend.</summary>
public partial class StudioRuntimeUnity
{
    /// <summary>True when the scene's world has been saved in the local scenes folder.</summary>
    public static Task<bool> IsSceneAvailableOffline(RmpScene scene)
    {
        return Task.Run(() => sceneManager != null && File.Exists(sceneManager.GetWorldFilePath(scene.scene_id)));
    }
}
