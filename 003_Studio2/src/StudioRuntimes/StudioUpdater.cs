/*
 * Update flow for the running Studio: read the version manifest, download the installer it names,
 * then launch it. GetVersionInfoAsync turns the manifest into a StudioVersion that carries the
 * update type and the installer address. DownloadInstallerAsync streams that installer into a
 * per-version temporary folder, reporting progress chunk by chunk. StartInstallation then opens
 * the downloaded file as the platform requires. Manifest reading and the shared HTTP client come
 * from StudioVersion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;

namespace StudioRuntimes
{
    /// <summary>
    /// Checks the version manifest for a newer Studio, downloads its installer and starts it.
    /// </summary>
    public class StudioUpdater
    {
        private const int BUFFER_SIZE = 81920;

        private readonly ISettings _settings;
        private readonly Version _currentVersion;
        private readonly RmpUserPlatform _platform;
        private readonly AuthEnvironment _environment;
        private readonly Serilog.ILogger _logger;

        public StudioUpdater(ISettings settings, Version currentVersion, RmpUserPlatform platform, AuthEnvironment environment)
        {
            _settings = settings;
            _currentVersion = currentVersion;
            _platform = platform;
            _environment = environment;
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<StudioUpdater>();
        }

        public async Task<StudioVersion> GetVersionInfoAsync()
        {
            Uri manifestUri = StudioVersion.GetManifestUri(_settings, _environment, _platform);
            StudioVersionManifest manifest = await StudioVersion.GetStudioVersionManifest(manifestUri);
            // A relative installer name resolves against the manifest address, so "Setup.exe" next
            // to .../a/manifest.json becomes .../a/Setup.exe, while an absolute address is used as
            // given.
            var versionInfo = new StudioVersion(manifest.Version, _currentVersion, new Uri(manifestUri, manifest.Installer));
            _logger.Information("Running {CurrentVersion}, latest {LatestVersion}: update {UpdateType}",
                _currentVersion, manifest.Version, versionInfo.UpdateType);
            return versionInfo;
        }

        /// <summary>
        /// Downloads the installer into the temporary folder; returns its path, or null when the server refuses it.
        /// </summary>
        public async Task<string> DownloadInstallerAsync(StudioVersion versionInfo, IProgress<DownloadProgress> progress)
        {
            using HttpResponseMessage response = await StudioVersion.httpClient.GetAsync(versionInfo.InstallerUri, HttpCompletionOption.ResponseHeadersRead);
            // Only a non-success status gives null; network and file errors still surface as
            // exceptions.
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning("Installer {Uri} not downloaded: {StatusCode}", versionInfo.InstallerUri, response.StatusCode);
                return null;
            }

            // Each version downloads into a folder of its own under the temporary path.
            string folder = Path.Combine(Path.GetTempPath(), "JalvorixStudioUpdates", versionInfo.Version.ToString());
            Directory.CreateDirectory(folder);
            // The file name is the last segment of the unescaped installer path.
            string path = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(versionInfo.InstallerUri.AbsolutePath)));
            // Data goes to the .part file and is moved to the final name only after the copy ends,
            // so the final path never holds a partial download; an older file there is
            // overwritten.
            string partPath = path + ".part";

            // Without a Content-Length header the total is null, and progress carries only the
            // bytes read.
            long? totalLength = response.Content.Headers.ContentLength;
            long bytesRead = 0;
            var buffer = new byte[BUFFER_SIZE];
            await using (Stream source = await response.Content.ReadAsStreamAsync())
            await using (var target = new FileStream(partPath, FileMode.Create, FileAccess.Write))
            {
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read);
                    bytesRead += read;
                    // Progress is reported once per chunk read, with the running byte count.
                    progress?.Report(new DownloadProgress(bytesRead, totalLength));
                }
            }

            File.Move(partPath, path, true);
            _logger.Information("Installer downloaded to {Path} ({Bytes} bytes)", path, bytesRead);
            return path;
        }

        /// <summary>
        /// Starts the installer as the platform opens one: through the shell on Windows, with `open` on macOS, else run directly.
        /// </summary>
        public void StartInstallation(string pathToInstaller)
        {
            ProcessStartInfo startInfo;
            if (OperatingSystem.IsWindows())
            {
                startInfo = new ProcessStartInfo(pathToInstaller) { UseShellExecute = true };
            }
            else if (OperatingSystem.IsMacOS())
            {
                startInfo = new ProcessStartInfo("open") { ArgumentList = { pathToInstaller } };
            }
            else
            {
                // On other systems the file is first made executable for its owner, since it is
                // run directly.
                File.SetUnixFileMode(pathToInstaller, File.GetUnixFileMode(pathToInstaller) | UnixFileMode.UserExecute);
                startInfo = new ProcessStartInfo(pathToInstaller);
            }

            _logger.Information("Starting installer {Path}", pathToInstaller);
            Process.Start(startInfo);
        }
    }
}
