/*
 * Drives the developer window's tabs through the GUI helper: it clicks by label, runs 0.02 s
 * frames and reads back the texts drawn. Each test starts with a reset frame loop and a settings
 * file that turns on the developer feature flags and the profiler GUI. Dispose adds the same
 * settings with those flags off, resumes the export scheduler, and removes the temp folder. The
 * tests run, cancel, remove and auto-clear a scheduler task, unfold a scene's hierarchy, and read
 * the profiler's frame rate and log counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DorvaTix;
using Entities;
using Entities.Components;
using GarmeDor.models.ValueObjects;
using Jalvorix.Configuration;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Start
{
    /// <summary>
    /// The Start collection disables parallel runs, because these tests change process-wide
    /// settings and the frame loop.
    /// </summary>
    [Collection("Start")]
    public class DeveloperWindowTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own settings folder.
        /// </summary>
        private readonly string _settingsFolder = Directory.CreateTempSubdirectory("developer-window").FullName;

        public DeveloperWindowTests()
        {
            UnityPlayerLoop.Reset();
            SetDeveloperTools(true);
        }

        public void Dispose()
        {
            UnityPlayerLoop.Reset();
            SetDeveloperTools(false);
            StudioRuntimeUnity.GetExportScheduler().Resume();
            Directory.Delete(_settingsFolder, true);
        }

        private void SetDeveloperTools(bool enabled)
        {
            // The bool is written into the file name, so settings.True.json and
            // settings.False.json are two files added in turn rather than one file rewritten.
            string path = Path.Combine(_settingsFolder, $"settings.{enabled}.json");
            string value = enabled ? "true" : "false";
            // The doubled braces in the interpolated strings produce the literal braces of the
            // JSON.
            File.WriteAllText(path, $"{{ \"FeatureFlags\": {{ \"UseCrossSceneExports\": {value}, \"HierarchyVisualizer\": {value} }}, " +
                $"\"JalvorixProfiler\": {{ \"EnableStudioProfilerGUI\": {value} }} }}");
            SettingsManager.AddFile(path, false);
        }

        private static GameObject DeveloperWindow()
        {
            var window = new GameObject("DeveloperWindow");
            window.AddComponent<DeveloperGUIWindowManager>();
            return window;
        }

        private static void Frame()
        {
            UnityPlayerLoop.RunFrame(0.02f);
        }

        /// <summary>
        /// Clicks '&gt;' to open the window and then the named tab. It runs one frame after the
        /// first click and two after the second before the tab's texts are read.
        /// </summary>
        private static void Open(string tab)
        {
            GUI.Click(">");
            Frame();
            GUI.Click(tab);
            Frame();
            Frame();
        }

        private static string FrameUntilDrawn(Func<string, bool> match)
        {
            // Polls for up to 500 frames with 10 ms sleeps between them, roughly five seconds, for
            // results that are not ready within one frame. On timeout, the message lists
            // everything drawn in the last frame.
            for (int i = 0; i < 500; i++)
            {
                Frame();
                string text = GUI.DrawnTexts.FirstOrDefault(match);
                if (text != null)
                {
                    return text;
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException("not drawn: " + string.Join(" / ", GUI.DrawnTexts));
        }

        [Fact]
        public void ExportSchedulerTabRunsCancelsAndRemovesARandomTask()
        {
            DeveloperWindow().AddComponent<ExportSchedulerGUIWindow>();
            Open("Export Scheduler");

            GUI.Click("Random Task");
            // The task's label is kept so that its removal can be checked; the Cancel button is
            // awaited before it is clicked.
            string task = FrameUntilDrawn(t => t.StartsWith("Task no."));
            FrameUntilDrawn(t => t == "Cancel");
            GUI.Click("Cancel");
            FrameUntilDrawn(t => t == "Remove");
            GUI.Click("Remove");
            Frame();
            Frame();

            // After Remove and two frames, the task's label must no longer be drawn.
            Assert.DoesNotContain(task, GUI.DrawnTexts);
            // Pausing must turn the button into Resume and stop processing; Dispose resumes the
            // scheduler for the other tests.
            GUI.Click("Pause");
            FrameUntilDrawn(t => t == "Resume");
            Assert.False(StudioRuntimeUnity.GetExportScheduler().IsProcessing);
        }

        [Fact]
        public void ExportSchedulerTabClearsFinishedTasksByItselfWhenAskedTo()
        {
            DeveloperWindow().AddComponent<ExportSchedulerGUIWindow>();
            Open("Export Scheduler");
            // With auto-clear on, a finished task has to leave the list without a Remove click.
            GUI.Click("Auto Clear Completed");
            Frame();

            GUI.Click("Random Task");
            string task = FrameUntilDrawn(t => t.StartsWith("Task no."));
            GUI.Click("Cancel");

            // Waits for a frame that draws the Random Task button but no longer the cancelled
            // task's label.
            FrameUntilDrawn(t => t == "Random Task" && !GUI.DrawnTexts.Contains(task));
        }

        [Fact]
        public async Task HierarchyTabShowsTheActiveScenesEntitiesAndUnfoldsTheirChildren()
        {
            string devicePorts = Path.Combine(_settingsFolder, "devices.json");
            // The receiver and remote API ports both come from GetFreePort, so the device services
            // bind to ports that were free when the test ran.
            File.WriteAllText(devicePorts, $"{{ \"Devices\": {{ \"Receiver\": {{ \"Port\": {Stubs.Servers.UpdateServer.GetFreePort()} }}, " +
                $"\"RemoteApi\": {{ \"Port\": {Stubs.Servers.UpdateServer.GetFreePort()} }} }} }}");
            SettingsManager.AddFile(devicePorts, false);
            await StudioRuntimeUnity.StartDeviceServices();
            StudioRuntimeUnity.StartSceneServices();
            var world = StudioRuntimeUnity.sceneManager.OpenScene(new SceneId("hierarchy-tab"), new ProjectId("developer"), "Hierarchy").world;
            var actor = new Entity("Actor");
            actor.AddComponent(new TransformComponent { localPosition = new System.Numerics.Vector3(1f, 2.5f, -3f) });
            var hips = new Entity("Hips");
            hips.AddComponent(new TransformComponent());
            actor.AddChild(hips);
            world.AddEntity(actor);
            DeveloperWindow().AddComponent<HierarchyVisualizer>();

            Open("Hierarchy");
            // Checked before the next click: no row starting with Hips may be drawn yet, so the
            // child starts folded.
            bool hipsFolded = !GUI.DrawnTexts.Any(t => t.StartsWith("Hips"));
            // The window and tab are already open here, so this '>' click is expected to unfold
            // the actor; the Hips row must appear after two frames.
            GUI.Click(">");
            Frame();
            Frame();

            // Positions are expected with three decimals, for example localPosition (1, 2.5, -3)
            // drawn as (1.000, 2.500, -3.000).
            Assert.Contains("Actor - (1.000, 2.500, -3.000)", GUI.DrawnTexts);
            Assert.True(hipsFolded);
            Assert.Contains("Hips - (0.000, 0.000, 0.000)", GUI.DrawnTexts);
            // The scene and the device services started above are closed again at the end of the
            // test.
            StudioRuntimeUnity.sceneManager.CloseActiveScene();
            await StudioRuntimeUnity.StopDeviceServices();
        }

        [Fact]
        public void ProfilerTabShowsFrameRateAndLogCountsOnceSubscribed()
        {
            GameObject window = DeveloperWindow();
            var viewer = window.AddComponent<JalvorixProfilerViewer>();
            // The viewer's profiler manager is a private field, so it is set through reflection on
            // the same window object.
            typeof(JalvorixProfilerViewer).GetField("jalvorixProfiler", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(viewer, window.AddComponent<JalvorixProfilerManager>());
            viewer.Initialize(window.AddComponent<StudioRuntimeUnity>());
            Open("Profiler");
            // Before subscribing, the tab must only ask for a subscription.
            Assert.Contains(GUI.DrawnTexts, t => t.Contains("Please subscribe first."));

            GUI.Click("Subscribe");
            // Twelve 0.02 s frames run after subscribing, before any log is written.
            for (int i = 0; i < 12; i++)
            {
                Frame();
            }
            Debug.LogError("an error");
            Debug.LogError("another error");
            Debug.LogException(new InvalidOperationException("an exception"));
            Frame();
            Frame();

            string shown = GUI.DrawnTexts.Single(t => t.Contains("Jalvorix Profiler Window"));
            // Every frame lasts 0.02 s, so each FPS figure is 1 / 0.02 = 50.
            Assert.Contains("FPS: avg | 1% | 0.1% [#samples] 50 | 50 | 50 [1024]", shown);
            // Two LogError calls and one LogException must show as error 2 and exception 1; the
            // log and warning counts are matched as any number.
            Assert.Matches(new Regex(@"Logs: log \| warning \| error \| exception \d+ \| \d+ \| 2 \| 1"), shown);
            Assert.Contains("Unsubscribe", GUI.DrawnTexts);
        }
    }
}
