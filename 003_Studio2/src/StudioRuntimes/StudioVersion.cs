/*
 * Describes a published Studio version next to the running one and reads the version manifest.
 * GetUpdateType ranks the difference as none, patch, minor or major. The static members find the
 * manifest address, fetch and check its JSON, and share one HttpClient, which StudioUpdater also
 * uses for downloads.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Newtonsoft.Json;

namespace StudioRuntimes
{
    /// <summary>
    /// A published Studio version compared with the running one; the static members read the version manifest.
    /// </summary>
    public class StudioVersion
    {
        public const string MANIFEST_URL_SETTING = "StudioUpdater:ManifestUrl";

        /// <summary>
        /// One client serves every manifest request and installer download.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();

        public Version Version { get; }
        public UpdateType UpdateType { get; }
        public Uri InstallerUri { get; }

        public StudioVersion(Version latestVersion, Version currentVersion, Uri installerUri)
        {
            Version = latestVersion;
            UpdateType = GetUpdateType(currentVersion, latestVersion);
            InstallerUri = installerUri;
        }

        public static UpdateType GetUpdateType(Version current, Version latest)
        {
            // Examples against 2.3.1: 2.3.1 or older gives None, 3.0.0 Major, 2.4.0 Minor, 2.3.2
            // Patch; a null latest gives None.
            if (latest == null || latest <= current) return UpdateType.None;
            if (latest.Major != current.Major) return UpdateType.Major;
            if (latest.Minor != current.Minor) return UpdateType.Minor;
            return UpdateType.Patch;
        }

        /// <summary>
        /// The manifest address: the setting StudioUpdater:ManifestUrl, else the CDN address of the environment and platform.
        /// </summary>
        public static Uri GetManifestUri(ISettings settings, AuthEnvironment environment, RmpUserPlatform platform)
        {
            // A missing or blank setting falls back to the address built from the environment and
            // platform.
            string url = settings.GetValue<string>(MANIFEST_URL_SETTING, null);
            return new Uri(string.IsNullOrWhiteSpace(url) ? JalvorixUrls.GetStudioVersionUrl(environment, platform) : url);
        }

        public static async Task<StudioVersionManifest> GetStudioVersionManifest(Uri manifestUri)
        {
            string json = await s_httpClient.GetStringAsync(manifestUri);
            StudioVersionManifest manifest = JsonConvert.DeserializeObject<StudioVersionManifest>(json);
            // A manifest that parses to null, lacks a version or names a blank installer throws
            // FormatException; malformed JSON and failed requests throw from the calls above.
            if (manifest?.Version == null || string.IsNullOrWhiteSpace(manifest.Installer))
            {
                throw new FormatException($"The version manifest at {manifestUri} names no version or no installer");
            }

            return manifest;
        }

        public static Task<StudioVersionManifest> GetStudioVersionManifest(AuthEnvironment environment, RmpUserPlatform platform)
        {
            // This overload reads the setting from the current settings.
            return GetStudioVersionManifest(GetManifestUri(SettingsManager.Current, environment, platform));
        }

        public static async Task<Version> GetLatestVersion(AuthEnvironment environment, RmpUserPlatform platform)
        {
            return (await GetStudioVersionManifest(environment, platform)).Version;
        }

        internal static HttpClient httpClient => s_httpClient;
    }
}
