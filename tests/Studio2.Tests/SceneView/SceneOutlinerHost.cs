using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Popups;
using Assets.Studio2.Scripts.Views.CenterPanelView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using EntityTypes.Enums;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities.UnityComponentUtilities;
using Studio2.Tests.Actors;
using Studio2.Tests.UI;
using StudioRuntimes;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Tests.SceneView
{
    /// <summary>
    /// The scene view as the scene holds it: the signed-in runtime with the icon set and the scene presenter
    /// (<see cref="ActorSceneHost"/>), the confirmation dialog, the Coil Pro firmware popup and the scene outliner with one section per kind of item.
    /// </summary>
    internal sealed class SceneOutlinerHost : IAsyncDisposable
    {
        /// <summary>
        /// One outliner section per kind. Clip and Folder get the clip instancer below.
        /// </summary>
        private static readonly SceneElementType[] s_sections =
        {
            SceneElementType.Actor, SceneElementType.Character, SceneElementType.Clip, SceneElementType.Folder,
            SceneElementType.LiveInput, SceneElementType.CoilPro, SceneElementType.GenericEntity
        };

        /// <summary>
        /// Inactive, so the components added to it do not wake before their private fields are set
        /// by reflection.
        /// </summary>
        private readonly GameObject _root = UnityHost.NewInactive("Studio");
        private GameObject _outliner, _centerPanel;
        private readonly List<string> _loggedErrors = new List<string>();

        public ActorSceneHost Runtime { get; } = new ActorSceneHost();
        public SceneOutlinerView View { get; private set; }
        public ConfirmationDialogPanel Confirmation { get; private set; }
        public Dictionary<SceneElementType, SceneOutlinerInstancer> Sections { get; } = new Dictionary<SceneElementType, SceneOutlinerInstancer>();

        public async Task Start()
        {
            // The colour config has to be in place before the root is activated.
            UnityHost.SetField(_root.AddComponent<StudioColorManager>(), "_config",
                new StudioColorManager.StudioColorManagerConfig { currentTheme = new ColorTheme() });
            Confirmation = _root.AddComponent<ConfirmationDialogPanel>();
            _root.AddComponent<CoilProPotentialFirmwareUpdatePanel>();   // a live Coil Pro may bring it up
            _root.SetActive(true);
            await Runtime.Start();
            // The static property has no public setter, so reflection points it at the host's
            // tracking manager.
            typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.mixPanelTrackingManager)).SetValue(null, Runtime.Tracking);
            _centerPanel = UnityHost.NewInactive("CenterPanel");   // takes Ctrl+Z and Ctrl+Y in the opened scene
            _centerPanel.AddComponent<CenterPanel>();
            _centerPanel.SetActive(true);

            _outliner = UnityHost.NewInactive("SceneOutliner");
            // The prefab stays inactive under the outliner; the instancers clone it for each row.
            var entryPrefab = UnityHost.NewInactive("Entry", _outliner.transform).AddComponent<SceneOutlinerEntry>();
            var instancers = new SerializedDictionary<SceneElementType, SceneOutlinerInstancer>();
            foreach (SceneElementType type in s_sections)
            {
                var section = new GameObject(type + " section");
                section.transform.SetParent(_outliner.transform, false);
                SceneOutlinerInstancer instancer = type is SceneElementType.Clip or SceneElementType.Folder
                    ? section.AddComponent<SceneOutlinerInstancerClip>()
                    : section.AddComponent<SceneOutlinerInstancer>();
                UnityHost.SetField(instancer, "_sceneElementType", type);
                UnityHost.SetField(instancer, "_entryPrefab", entryPrefab);
                var rows = new GameObject("Rows");
                rows.transform.SetParent(section.transform, false);
                UnityHost.SetField(instancer, "_container", rows.transform);
                // The same instancer goes into the view's dictionary and into Sections, so tests
                // read the rows the view fills.
                instancers[type] = Sections[type] = instancer;
            }
            View = _outliner.AddComponent<SceneOutlinerView>();
            UnityHost.SetField(View, "_entryInstancers", instancers);
            UnityHost.SetField(View, "_unityRectTransformCallbacks", _outliner.AddComponent<UnityRectTransformCallbacks>());
            var clipLength = UnityHost.NewInactive("Clip length", _outliner.transform).AddComponent<SceneClipLengthInfoController>();
            UnityHost.SetField(clipLength, "_durationText", clipLength.gameObject.AddComponent<TextMeshProUGUI>());
            UnityHost.SetField(clipLength, "_descriptionText", clipLength.gameObject.AddComponent<TextMeshProUGUI>());
            UnityHost.SetField(View, "_sceneClipLengthInfoController", clipLength);
            // Activated only after every field is set, so the view wakes fully wired.
            _outliner.SetActive(true);
        }

        /// <summary>The row showing the item of that name in its section (null when there is none).</summary>
        public SceneOutlinerEntry Row(SceneElementType section, string name) =>
            Sections[section].Entries.FirstOrDefault(x => x.value.Name == name);

        /// <summary>From now on, the errors and exceptions logged (with their stack) until the host goes.</summary>
        public List<string> CaptureLoggedErrors()
        {
            // Each call adds another subscription, so call it once per host or every error is
            // listed twice.
            Application.logMessageReceived += Application_logMessageReceived;
            return _loggedErrors;
        }

        private void Application_logMessageReceived(string message, string stack, LogType type)
        {
            // Warnings and asserts are ignored; only errors and exceptions are kept.
            if (type is LogType.Exception or LogType.Error)
                _loggedErrors.Add(message + stack);
        }

        /// <summary>Ctrl held with the key in a frame, as the user gives a shortcut (Ctrl+Z undo, Ctrl+Y redo).</summary>
        public static void PressCtrl(KeyCode key)
        {
            // Ctrl goes down before the key and up after it, so both are held in the first frame.
            // The second frame registers the release.
            Input.PressKey(KeyCode.LeftControl);
            Input.PressKey(key);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(key);
            Input.ReleaseKey(KeyCode.LeftControl);
            UnityPlayerLoop.RunFrame(0.02f);
        }

        /// <summary>Runs frames (the scene view mirrors the world on the main thread) until the condition holds.</summary>
        public static async Task RunFramesUntil(Func<bool> condition)
        {
            // At most 500 frames, each followed by a 10 ms delay (at least 5 s in all). The delay
            // lets background threads move on.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                UnityPlayerLoop.RunFrame(0.02f);
                await Task.Delay(10);
            }
            // Checked again because the loop can also end by running out of frames.
            if (!condition())
                throw new TimeoutException("the scene view did not get there");
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribed first, so errors from teardown are not collected.
            Application.logMessageReceived -= Application_logMessageReceived;
            // The view is torn down and destroyed, with the center panel, before the runtime is
            // disposed; the root goes last.
            View.Teardown();
            Object.DestroyImmediate(_outliner);
            Object.DestroyImmediate(_centerPanel);
            await Runtime.DisposeAsync();
            Object.DestroyImmediate(_root);
        }
    }
}
