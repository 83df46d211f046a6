using System;
using Newtonsoft.Json;

namespace StudioRuntimes
{
    /// <summary>
    /// The version_manifest.json published beside the installers: the latest version and where its installer is.
    /// </summary>
    public class StudioVersionManifest
    {
        [JsonProperty("version")]
        public Version Version { get; set; }

        /// <summary>
        /// Installer address, absolute or relative to the manifest's address.
        /// </summary>
        [JsonProperty("installer")]
        public string Installer { get; set; }
    }
}
