using System.IO;
using Entities.Animator;
using Entities.Helper.Clock;
using Entities.Persistence;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes;
using StudioRuntimes.Managers;

/// <summary>
/// The scene services: the scene manager, the animator of the open scene (driven by the frame clock) and saving a
/// scene's world to a file.
/// </summary>
public partial class StudioRuntimeUnity
{
    public static StudioSceneManager sceneManager { get; private set; }

    /// <summary>The animator of the open scene, or null while no scene is open.</summary>
    public static EventVariable<WorldAnimatorController> worldAnimator { get; } = new EventVariable<WorldAnimatorController>();

    public static SceneId activeSceneId => sceneManager?.activeSceneId;

    public static string ScenesFolder => Path.Combine(persistentDataPath, "Scenes");

    /// <summary>Creates the scene manager and registers it and the animator for injection.</summary>
    public static void StartSceneServices()
    {
        sceneManager = new StudioSceneManager(ScenesFolder);
        DependencySolver.Register(StudioInjectionKey.IStudioSceneManager, sceneManager);
        DependencySolver.Register(StudioInjectionKey.WorldAnimatorController, worldAnimator);

        sceneManager.onSceneLoaded += (_, scene) =>
        {
            scene.worldAnimatorController.SetClock(UnityClock.instance);
            worldAnimator.Value = scene.worldAnimatorController;
        };
        // the animator stays set while the scene view leaves the scene (ScenePresenter pauses and clears it last)
        sceneManager.onSceneUnloaded += (_, _) => worldAnimator.Value?.SetClock(null);
        FeedDevicesIntoOpenScenes(sceneManager);
    }

    public static void CloseScene(SceneId sceneId) => sceneManager?.CloseScene(sceneId);

    /// <summary>Writes a scene's world to its file in the scenes folder.</summary>
    public static void SaveSceneWorldToFile(IStudioScene scene)
    {
        Serializer.WorldSerializer.SaveWorldResource(Path.Combine(ScenesFolder, scene.sceneId.Value + StudioSceneManager.WorldFileExtension), scene.world);
    }
}
