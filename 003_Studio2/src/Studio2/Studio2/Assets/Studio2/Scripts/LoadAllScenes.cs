/*
 * Adds every scene in the build settings except index 0 to the open scenes. It can do this in one
 * synchronous pass or as a coroutine that waits for each load to finish. Both versions first set
 * the render frame interval to 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
namespace Studio2.Scripts
{
    public class LoadAllScenes : MonoBehaviour
    {
        public void LoadScenes()
        {
            OnDemandRendering.renderFrameInterval = 1;
            int totalScenes = SceneManager.sceneCountInBuildSettings;

            // The loop starts at 1, so index 0 is never loaded here, and with one scene or none in
            // the build nothing happens.
            for (int index = 1; index < totalScenes; index++)
            {
                SceneManager.LoadScene(index, LoadSceneMode.Additive);
            }
        }

        public IEnumerator LoadScenesAsync()
        {
            OnDemandRendering.renderFrameInterval = 1;
            int totalScenes = SceneManager.sceneCountInBuildSettings;

            for (int index = 1; index < totalScenes; index++)
            {
                AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(index, LoadSceneMode.Additive);
                // Yielding the operation holds the coroutine until this scene finishes loading, so
                // the loads run one after another; this only works when started through
                // StartCoroutine.
                yield return asyncOperation;
            }
        }

        public bool IsSceneLoaded(string sceneName_no_extention)
        {
            return false;
        }
    }
}
