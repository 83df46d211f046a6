using System;
using System.Collections.Generic;
using System.IO;
using Entities.Abstractions.Helper.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
    public static class BuildVersionFileReader
    {
        private const string VERSION_FILE_NAME = "studio_version.txt";
        private const string ENVIRONMENT_FILE_NAME = "studio_environment.json";
        private static Version s_version;
        private static Dictionary<string, string> s_environment;
        private static string s_environmentVersion;

        public static Version Version
        {
            get
            {
                // Cached after the first read. Text that isn't a valid version string makes the
                // Version constructor throw, and then nothing is cached.
                if (s_version == null)
                {
                    string fileContent = IOHelper.ReadAllText(Path.Combine(Application.streamingAssetsPath, VERSION_FILE_NAME));
                    s_version = string.IsNullOrWhiteSpace(fileContent) ? LocalBuildVersion : new Version(fileContent);
                }

                return s_version;
            }
        }

        /// <summary>
        /// Initialized when the type initializes, so it is ready before any getter falls back to
        /// it.
        /// </summary>
        public static readonly Version LocalBuildVersion = new Version(0, 0, 0, 0);

        public static Dictionary<string, string> Environment
        {
            get
            {
                if (s_environment == null)
                {
                    string fileContent = IOHelper.ReadAllText(Path.Combine(Application.streamingAssetsPath, ENVIRONMENT_FILE_NAME));

                    // The blank-file dictionary holds only an empty key, so lookups for "branch"
                    // or "commit_hash" miss and EnvironmentVersion uses its fallbacks.
                    s_environment = string.IsNullOrWhiteSpace(fileContent) ? new Dictionary<string, string> { { "", "" } } :
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent);
                }

                return s_environment;
            }
        }

        public static string EnvironmentVersion
        {
            get
            {
                if (s_environmentVersion == null)
                {
                    Environment.TryGetValue("branch", out string environment);
                    Environment.TryGetValue("commit_hash", out string hash);
                    // Keeps at most seven characters of the hash. For example, "abcdef123" becomes
                    // " (abcdef1)", and a missing or empty hash adds nothing.
                    string commitHash = string.IsNullOrEmpty(hash) ? "" : " (" + hash.Substring(0, Math.Min(7, hash.Length)) + ")";
                    // Without a branch entry, the lowercased Studio2Environment.environment is
                    // used. Example: branch "main" with version 3.38.0.7377 gives
                    // "main-3.38.0.7377 (abcdef1)".
                    string env = environment ?? Studio2Environment.environment.ToString().ToLower();
                    s_environmentVersion = $"{env}-{Version}{commitHash}";
                }

                return s_environmentVersion;
            }
        }

        /// <summary>
        /// Returns the "Studio version" without the Revision e.g. "3.38.0"
        /// </summary>
        public static string VersionWithoutRevision => Version.ToString(3);
        /// <summary>
        /// Returns the Studio version without the Revision and without dots and as an Integer (so no comparisons with a string are possible anymore)
        /// </summary>
        public static int VersionWithoutRevisionInt => !int.TryParse(VersionWithoutRevision.Replace(".", string.Empty), out int versionInt) ? 0 : versionInt;
        /// <summary>
        /// Returns the Revision of the Studio Version e.g. "7377"
        /// </summary>
        public static string VersionRevision => Version.Revision.ToString();
    }
}
