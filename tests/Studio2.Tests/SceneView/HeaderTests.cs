/*
 * Checks the center panel's header against scene and recording state. The test registers a scene
 * manager and an animator-controller variable with the dependency solver, then brings up an
 * inactive scene presenter, a shortcuts manager and the panel, and runs one frame. It then opens a
 * scene and toggles recording through the UI context manager, reading the panel's clip name,
 * recording flag and time. Most values are read before the objects are destroyed and only asserted
 * afterwards, so the cleanup still runs when an assertion fails.
 */
using System;
using System.IO;
using Assets.Studio2.Scripts.Views.CenterPanelView;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Animator;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Tests.UI;
using StudioRuntimes.Managers;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.SceneView
{
    [Collection("UnityPlayerLoop")]
    public class HeaderTests
    {
        // D7: the center overlay follows the opened scene's active clip and the recording state with its time.
        [Fact]
        public void D7_CenterPanelShowsNoActiveClipForOpenedScene_AndRecordingStateWithTime()
        {
            // A folder named with a new GUID under the temp path gives each run its own scene
            // storage.
            var manager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-header-" + Guid.NewGuid()));
            DependencySolver.Register(StudioInjectionKey.IStudioSceneManager, manager);
            DependencySolver.Register(StudioInjectionKey.WorldAnimatorController, new EventVariable<WorldAnimatorController>());
            // The scene's ScenePresenter, present but not started: the panel only listens to its events.
            ScenePresenter.instance = UnityHost.NewInactive("ScenePresenter").AddComponent<ScenePresenter>();
            var shortcuts = new GameObject("Shortcuts").AddComponent<ShortcutsManager>();
            var root = UnityHost.NewInactive("CenterPanel");
            var panel = root.AddComponent<CenterPanel>();
            // The panel's object is switched on only after CenterPanel is added, so the component
            // starts with the registrations above already in place.
            root.SetActive(true);
            // One frame lets the panel finish starting before a scene is opened.
            UnityPlayerLoop.RunFrame(0.02f);

            manager.OpenScene(new SceneId("scene-" + Guid.NewGuid()), new ProjectId("project-h"), "Header scene");
            var clipName = panel.ActiveClipName;
            StudioUIManager.uiContextManager.SetIsRecording(true);
            var recording = panel.IsRecording;
            // Recording is turned back off so the shared UI context is left idle, and the panel is
            // then expected to show zero time.
            StudioUIManager.uiContextManager.SetIsRecording(false);
            UnityEngine.Object.DestroyImmediate(root);
            UnityEngine.Object.DestroyImmediate(shortcuts.gameObject);

            Assert.Equal("No Active clip", clipName);
            Assert.True(recording);
            Assert.False(panel.IsRecording);
            // The expected text is formatted the same way as the time, so it follows the current
            // culture's decimal separator.
            Assert.Equal(0f.ToString("0.00"), panel.RecordingTime);
        }
    }
}
