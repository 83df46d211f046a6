/*
 * Tests StudioUpdater against a local UpdateServer serving a temp folder. Each test publishes a
 * version_manifest.json there, and the settings file added in the constructor points the updater's
 * manifest URL at that server. One test downloads and starts an installer script, a theory checks
 * how the update type follows the version numbers, and two tests cover a manifest with no
 * installer and an installer missing on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Stubs.Servers;
using StudioRuntimes;
using Xunit;

namespace Studio2.Tests.Start
{
    [Collection("Start")]
    public class UpdaterTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("update-server").FullName;
        private readonly UpdateServer _server;
        /// <summary>
        /// This stays null unless a download happened, and only then does Dispose delete it.
        /// </summary>
        private string _downloadFolder;

        public UpdaterTests()
        {
            _server = new UpdateServer(_folder).Start();
            string settings = Path.Combine(_folder, "settings.json");
            File.WriteAllText(settings, $"{{ \"StudioUpdater\": {{ \"ManifestUrl\": \"{_server.BaseUri}version_manifest.json\" }} }}");
            SettingsManager.AddFile(settings, false);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
            if (_downloadFolder != null) Directory.Delete(_downloadFolder, true);
        }

        private void Publish(string version, string installer)
        {
            File.WriteAllText(Path.Combine(_folder, "version_manifest.json"), $"{{ \"version\": \"{version}\", \"installer\": \"{installer}\" }}");
        }

        private static StudioUpdater Updater(string currentVersion)
        {
            // The updater reads the current settings, so it picks up the manifest URL added by the
            // constructor.
            return new StudioUpdater(SettingsManager.Current, new Version(currentVersion), RmpUserPlatform.STUDIO, AuthEnvironment.Production);
        }

        [Fact]
        public async Task NewerVersionDownloadsItsInstallerWithProgressAndStartsIt()
        {
            string marker = Path.Combine(_folder, "installed.txt");
            // When run, the script writes a marker file. It is padded with 200,000 '#' comment
            // characters so the download is large enough to report progress more than once.
            string script = $"#!/bin/sh\necho installed > '{marker}'\n" + new string('#', 200_000) + "\n";
            File.WriteAllText(Path.Combine(_folder, "Jalvorix Studio 3.41.0.sh"), script);
            // The installer name is URL-encoded, with %20 for each space in the file name written
            // above.
            Publish("3.41.0.100", "Jalvorix%20Studio%203.41.0.sh");
            StudioUpdater updater = Updater("3.40.2.7");

            StudioVersion versionInfo = await updater.GetVersionInfoAsync();
            var reports = new List<DownloadProgress>();
            string path = await updater.DownloadInstallerAsync(versionInfo, new SyncProgress(reports.Add));
            updater.StartInstallation(path);
            // The download folder is recorded so Dispose can delete it.
            _downloadFolder = Path.GetDirectoryName(path);

            Assert.Equal(UpdateType.Minor, versionInfo.UpdateType);
            Assert.Equal(new Version(3, 41, 0, 100), versionInfo.Version);
            Assert.Equal(script, File.ReadAllText(path));
            Assert.True(reports.Count > 1);
            // Every report must carry the script's full length, and the last one must have read
            // all of it.
            Assert.All(reports, r => Assert.Equal(script.Length, r.TotalLength));
            Assert.Equal(script.Length, reports[^1].BytesRead);
            // Polls up to 100 × 100 ms, ten seconds, since the installer may finish after
            // StartInstallation returns.
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(File.Exists(marker), "the installer was not started");
        }

        [Theory]
        [InlineData("3.40.2.7", "3.40.2.7", UpdateType.None)]
        [InlineData("3.40.2.7", "3.39.9.9", UpdateType.None)]
        [InlineData("3.40.2.7", "3.40.2.8", UpdateType.Patch)]
        [InlineData("3.40.2.7", "4.0.0.0", UpdateType.Major)]
        public async Task UpdateTypeFollowsTheFirstVersionPartThatGrew(string current, string published, UpdateType expected)
        {
            Publish(published, "installer.exe");

            StudioVersion versionInfo = await Updater(current).GetVersionInfoAsync();

            Assert.Equal(expected, versionInfo.UpdateType);
        }

        [Fact]
        public async Task ManifestNamingNoInstallerIsRefused()
        {
            // This manifest has a version but no installer key, and reading it must throw
            // FormatException.
            File.WriteAllText(Path.Combine(_folder, "version_manifest.json"), "{ \"version\": \"9.0.0.0\" }");

            await Assert.ThrowsAsync<FormatException>(() => Updater("3.40.2.7").GetVersionInfoAsync());
        }

        [Fact]
        public async Task InstallerMissingOnTheServerGivesNoPath()
        {
            Publish("9.0.0.0", "missing.exe");
            StudioUpdater updater = Updater("3.40.2.7");

            // No progress reporter is passed, and an installer the server does not have must give
            // a null path.
            string path = await updater.DownloadInstallerAsync(await updater.GetVersionInfoAsync(), null);

            Assert.Null(path);
        }

        /// <summary>
        /// Calls the callback at once on the reporting thread. Progress&lt;T&gt; would post reports
        /// through the captured synchronization context or the thread pool, so the list could still
        /// be filling when the asserts run.
        /// </summary>
        private sealed class SyncProgress : IProgress<DownloadProgress>
        {
            private readonly Action<DownloadProgress> _report;

            public SyncProgress(Action<DownloadProgress> report) => _report = report;

            public void Report(DownloadProgress value) => _report(value);
        }
    }
}
