/*
 * Builds the start-up scene in code. A root named Main is kept inactive while its children and
 * components are added and their serialized fields are set by reflection, then it is activated
 * once. That way every component's Awake and OnEnable find their references already in place. Load
 * returns the MainInitializer it wired.
 */
using System.Reflection;
using DorvaTix;
using Studio2.Scripts;
using Studio2.Scripts.Views.Splash;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The start-up scene as Unity loads it: its GameObjects with their components, the serialized fields filled, then
    /// activated (Awake and OnEnable run; Start runs on the first frame).
    /// </summary>
    public static class StartupScene
    {
        public static MainInitializer Load()
        {
            var root = new GameObject("Main");
            // Deactivating first holds back Awake and OnEnable for everything added below; without
            // it, each AddComponent would run them right away, before SetField fills their fields.
            root.SetActive(false);

            var profilerViewer = Child(root, "JalvorixProfilerViewer").AddComponent<JalvorixProfilerViewer>();
            SetField(profilerViewer, "jalvorixProfiler", Child(root, "JalvorixProfiler").AddComponent<JalvorixProfilerManager>());
            Child(root, "DeveloperGUIWindow").AddComponent<DeveloperGUIWindowManager>();

            var mainInitializer = root.AddComponent<MainInitializer>();
            SetField(mainInitializer, "_sceneLoader", Child(root, "LoadAllScenes").AddComponent<LoadAllScenes>());
            SetField(mainInitializer, "_runtimeUnity", Child(root, "StudioRuntimeUnity").AddComponent<StudioRuntimeUnity>());
            SetField(mainInitializer, "_rokoProfilerViewer", profilerViewer);
            // progressText comes back through out, so ConsoleSplashView watches the same text
            // object that the splash writes to.
            SplashScreen splash = CreateSplashScreen(root, out TMP_Text progressText);
            SetField(mainInitializer, "_splashScreen", splash);
            root.AddComponent<ConsoleSplashView>().progressText = progressText;

            root.SetActive(true);
            return mainInitializer;
        }

        private static SplashScreen CreateSplashScreen(GameObject root, out TMP_Text progressText)
        {
            GameObject splashObject = Child(root, "SplashScreen");
            splashObject.AddComponent<CanvasGroup>();
            var splash = splashObject.AddComponent<SplashScreen>();
            SetField(splash, "_versionText", Child(splashObject, "Version").AddComponent<TextMeshProUGUI>());
            SetField(splash, "_statusText", Child(splashObject, "Status").AddComponent<TextMeshProUGUI>());
            progressText = Child(splashObject, "Progress").AddComponent<TextMeshProUGUI>();
            SetField(splash, "_progressText", progressText);
            SetField(splash, "_percentageText", Child(splashObject, "Percentage").AddComponent<TextMeshProUGUI>());
            SetField(splash, "_progressBar", Child(splashObject, "ProgressBar").AddComponent<Slider>());
            // This field gets the bare GameObject from Child, not a component on it.
            SetField(splash, "_loadingSpinner", Child(splashObject, "Spinner"));
            return splash;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Parenting makes the child follow the root's active state, so it stays inactive until
            // the root is activated.
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static void SetField(object component, string name, object value)
        {
            // Looks the field up on the runtime type, public or not; an unknown name makes
            // GetField return null, so SetValue throws NullReferenceException, and a value of the
            // wrong type makes SetValue throw ArgumentException.
            component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
        }
    }
}
