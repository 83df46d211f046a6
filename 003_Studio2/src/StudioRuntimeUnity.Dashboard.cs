using System;
using System.IO;
using System.Threading.Tasks;
using GarmeDor.models;

/// <summary>Opening a dashboard scene, and whether it can be opened without the backend.</summary>
public partial class StudioRuntimeUnity
{
    /// <summary>True when the scene's world has been saved in the local scenes folder.</summary>
    public static Task<bool> IsSceneAvailableOffline(RmpScene scene)
    {
        return Task.Run(() => sceneManager != null && File.Exists(sceneManager.GetWorldFilePath(scene.scene_id)));
    }

    /// <summary>
    /// Opens the scene (its saved world, or a new one) on the main thread, as the scene view expects, and, when asked,
    /// switches the main canvas to the scene view; the open is tracked with its source. The task ends once the scene is open.
    /// </summary>
    public static Task OpenScene(RmpScene scene, SceneOpenSources source, bool showSceneView)
    {
        var opened = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        AsyncThread.RunOnMainThread(() =>
        {
            try
            {
                sceneManager.OpenScene(scene.scene_id, scene.project_id, scene.name);
                mixPanelTrackingManager?.TrackDashboardSceneOpened(scene.project_id, scene.scene_id, source);
                if (showSceneView)
                {
                    StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
                }
                opened.SetResult(true);
            }
            catch (Exception exception)
            {
                opened.SetException(exception);
            }
        });
        return opened.Task;
    }
}
