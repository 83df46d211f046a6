/*
 * Runs the start-up scene once through the frame loop against a local update server and backend.
 * It checks the splash log's first and last lines, the fade-out, and the analytics events sent.
 * The constructor builds a private StreamingAssets folder holding the build's firmware files, a
 * version file, and a settings file that points the updater at the local manifest and takes device
 * ports from GetFreePort. The Application path variables are pointed at these folders. Dispose
 * stops the services the start launched, clears static runtime fields by reflection, restores the
 * path variables and deletes the servers and folder.
 */
using System;
using System.IO;
using System.Linq;
using Studio2.Tests.Backend;
using Stubs.Servers;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Start
{
    /// <summary>
    /// A1: the start-up scene's MainInitializer run on the stand-in's frame loop, with the update and backend stand-ins.
    /// MainInitializer configures the environment once per process, so the start runs once here.
    /// </summary>
    [Collection("UnityPlayerLoop")]
    public class StartupTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("startup").FullName;
        private readonly UpdateServer _updateServer;
        /// <summary>
        /// Each test instance starts its own backend and disposes it in Dispose.
        /// </summary>
        private readonly BackendServer _backend = TestBackend.Start();

        public StartupTests()
        {
            string streamingAssets = Directory.CreateDirectory(Path.Combine(_folder, "StreamingAssets")).FullName;
            string updates = Directory.CreateDirectory(Path.Combine(_folder, "updates")).FullName;
            // Every firmware file is copied, keeping its path relative to the build's
            // StreamingAssets folder.
            foreach (string firmware in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Firmware"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(streamingAssets, Path.GetRelativePath(AppContext.BaseDirectory + "StreamingAssets", firmware));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(firmware, copy);
            }
            _updateServer = new UpdateServer(updates).Start();
            // The published manifest and the local version file carry the same version, 3.40.2.7.
            File.WriteAllText(Path.Combine(updates, "version_manifest.json"), "{ \"version\": \"3.40.2.7\", \"installer\": \"installer.exe\" }");
            File.WriteAllText(Path.Combine(streamingAssets, "studio_version.txt"), "3.40.2.7");
            File.WriteAllText(Path.Combine(streamingAssets, "settings.json"),
                $"{{ \"StudioUpdater\": {{ \"ManifestUrl\": \"{_updateServer.BaseUri}version_manifest.json\" }}, " +
                $"\"Devices\": {{ \"Receiver\": {{ \"Port\": {UpdateServer.GetFreePort()} }}, \"RemoteApi\": {{ \"Port\": {UpdateServer.GetFreePort()} }} }} }}");
            Environment.SetEnvironmentVariable(Application.StreamingAssetsPathVariable, streamingAssets);
            // Persistent data goes under this test's folder; Dispose puts back the shared test
            // run's path.
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, Path.Combine(_folder, "persistent"));
            UnityPlayerLoop.Reset();
        }

        public void Dispose()
        {
            // Dispose is synchronous, so the asynchronous stop is waited on by blocking.
            StudioRuntimeUnity.StopDeviceServices().GetAwaiter().GetResult();
            StudioRuntimeUnity.StopCommandApi();
            // Initialize keeps the environment's folder for the process; the other tests use their own.
            typeof(StudioRuntimeUnity).GetField("s_persistentDataPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // and its session metrics wait for the application's exit, which ends the process.
            typeof(StudioRuntimeUnity).GetField("onApplicationExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            UnityPlayerLoop.Reset();
            Environment.SetEnvironmentVariable(Application.StreamingAssetsPathVariable, null);
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, TestRun.PersistentDataPath);
            _updateServer.Dispose();
            _backend.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartUpRunsFromStartingToInitializationCompleteAndFadesTheSplashOut()
        {
            // A fresh process: the environment is chosen once, by the start (earlier tests may have read it).
            typeof(Studio2Environment).GetField("s_lazyEnvironment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Lazy<GarmeDor.models.auth.AuthEnvironment>(() => GarmeDor.models.auth.AuthEnvironment.Production));
            Player.StartupScene.Load();
            // The console splash's progress text collects the start-up's status lines, which the
            // test reads after the loop.
            TMP_Text progress = UnityEngine.Object.FindObjectOfType<Player.ConsoleSplashView>().progressText;

            // Runs up to 12000 frames with 5 ms sleeps, at least a minute, until the completion
            // line appears. If it never appears, the asserts below report what was reached.
            for (int i = 0; i < 12000 && !progress.text.Contains("INITIALIZATION COMPLETE"); i++)
            {
                UnityPlayerLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }

            // Lines are split on newlines, trimmed, and blank ones are dropped, so the first and
            // last entries are real status lines.
            string[] lines = progress.text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Assert.Equal("STARTING", lines.First());
            Assert.Equal("INITIALIZATION COMPLETE", lines.Last());
            // No line may carry the red colour tag or the word error.
            Assert.DoesNotContain(lines, l => l.Contains("<color=red>") || l.Contains("error"));
            Assert.Contains("LoadScenes end", lines);
            Assert.False(progress.gameObject.activeInHierarchy, "the splash screen did not fade out");
            // The start must not have asked the application to quit.
            Assert.False(UnityPlayerLoop.HasQuit);
            // The events may arrive after start-up, so this polls up to 500 × 10 ms for at least
            // two events with either name. The count covers both names together, so the asserts
            // below still check each one.
            for (int i = 0; i < 500 && _backend.Operations<PublicApiBackend>().MixpanelEvents.Count(e => (string)e["event_name"] is "studio_started" or "applicationopen_operation") < 2; i++)
            {
                System.Threading.Thread.Sleep(10);
            }
            Assert.Contains(_backend.Operations<PublicApiBackend>().MixpanelEvents.ToArray(), e => (string)e["event_name"] == "studio_started");
            // Single requires exactly one application-open event.
            var openApplication = _backend.Operations<PublicApiBackend>().MixpanelEvents.ToArray().Single(e => (string)e["event_name"] == "applicationopen_operation");
            Assert.Equal(1, (int)openApplication["event_properties"]["no_team_members"]);   // the user, owner of the team
        }
    }
}
