/*
 * Fetches the latest version and the version manifest through StudioVersion, reading the current
 * Studio2 environment and platform on each call so callers pass no arguments.
 */
using System;
using System.Threading.Tasks;
using StudioRuntimes;

namespace Studio2.Scripts.Managers
{
    public static class Studio2Version
    {
        public static async Task<Version> GetLatestVersion()
        {
            return await StudioVersion.GetLatestVersion(
                Studio2Environment.environment,
                Studio2Platform.Platform);
        }

        /// <summary>
        /// Uses the same environment and platform as GetLatestVersion, so both results describe one
        /// target.
        /// </summary>
        public static async Task<StudioVersionManifest> GetVersionManifest()
        {
            return await StudioVersion.GetStudioVersionManifest(
                Studio2Environment.environment,
                Studio2Platform.Platform);
        }
    }
}
