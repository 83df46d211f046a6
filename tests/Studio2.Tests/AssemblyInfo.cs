using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The Unity stand-in's frame loop, StudioRuntimeUnity's statics and the backend address are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Studio2.Tests
{
    internal static class TestRun
    {
        /// <summary>This run's own persistent data folder, so that the prefs (e.g. the rating panel's action counts) do not carry over from earlier runs.</summary>
        public static readonly string PersistentDataPath = Path.Combine(Path.GetTempPath(), "studio2-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void UseOwnPersistentDataPath()
        {
            Environment.SetEnvironmentVariable(UnityEngine.Application.PersistentDataPathVariable, PersistentDataPath);
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                if (Directory.Exists(PersistentDataPath))
                    Directory.Delete(PersistentDataPath, true);
            };
        }
    }
}
