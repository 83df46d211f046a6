using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Entities.Helper;
using Jalvorix.Configuration;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Backend
{
    /// <summary>
    /// Tests that talk to the backend stand-in: the program's backend host names resolve to one server per process,
    /// so these tests never run alongside each other.
    /// </summary>
    [CollectionDefinition(NAME, DisableParallelization = true)]
    public class TestBackend
    {
        public const string NAME = "Backend stand-in";

        /// <summary>Starts the backend stand-in in-process on a free port of 127.0.0.1.</summary>
        public static BackendServer Start()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped right away so the backend
            // server can bind that same port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new BackendServer(port);
            server.Start();
            return server;
        }

        /// <summary>Reads the settings shipped with the program (StreamingAssets) and sets the flags from them.</summary>
        public static void UseShippedSettings()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the build output folder to the one holding Studio2.sln, so the
            // settings path below works from any output depth.
            while (!File.Exists(Path.Combine(folder.FullName, "Studio2.sln")))
                folder = folder.Parent;

            // The settings are added before the flag is set, so the flag takes its value from the
            // shipped file.
            SettingsManager.AddFile(Path.Combine(folder.FullName, "003_Studio2", "StreamingAssets", "settings.json"), false);
            FeatureFlags.EntitiesResilience.SetEnabled(SettingsManager.Current);
        }
    }
}
