// Stand-in for Unity's UnityEngine.SceneManagement (UnityEngine.CoreModule). The build holds one scene, the start-up
// scene, whose objects the start program creates; loading it again raises sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public partial struct Scene
    {
        public int buildIndex { get; internal set; }

        public string name => buildIndex >= 0 && buildIndex < SceneManager.sceneCountInBuildSettings ? SceneManager.BuildSceneNames[buildIndex] : null;
    }

    public partial class SceneManager
    {
        /// <summary>The scenes of the build: only the start-up scene.</summary>
        internal static readonly string[] BuildSceneNames = { "Main" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => BuildSceneNames.Length;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= sceneCountInBuildSettings)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            sceneLoaded?.Invoke(new Scene { buildIndex = sceneBuildIndex }, mode);
        }

        /// <summary>Loads the scene at the start of the next frame; the returned operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= sceneCountInBuildSettings)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            operation.completed += _ => sceneLoaded?.Invoke(new Scene { buildIndex = sceneBuildIndex }, mode);
            UnityPlayerLoop.CompleteNextFrame(operation);
            return operation;
        }
    }
}
