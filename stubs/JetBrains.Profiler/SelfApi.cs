// Stand-in for JetBrains' profiler self-API (NuGet JetBrains.Profiler.SelfApi, namespace JetBrains.Profiler.SelfApi):
// dotTrace and dotMemory attached to the running process. Attach/detach and collecting state is kept; snapshots are
// written as small JSON files into the folder the config names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace JetBrains.Profiler.SelfApi
{
    public static class DotTrace
    {
        public sealed class Config
        {
            internal string Directory = Path.GetTempPath();
            internal bool TimelineProfiling;

            public Config SaveToDir(string directory)
            {
                Directory = directory;
                return this;
            }

            public Config UseTimelineProfilingType(bool useTimeline)
            {
                TimelineProfiling = useTimeline;
                return this;
            }
        }

        private static readonly object s_lock = new object();
        private static bool s_prerequisite;
        private static Config s_config;
        private static Stopwatch s_collecting;
        private static readonly List<double> s_collectedMs = new List<double>();
        private static int s_snapshotIndex;

        public static bool IsAttached => s_config != null;

        public static void EnsurePrerequisite()
        {
            // Only a flag is set; the real call downloads the dotTrace command-line tool when it
            // is missing.
            s_prerequisite = true;
        }

        public static void Attach(Config config)
        {
            lock (s_lock)
            {
                if (!s_prerequisite)
                    throw new InvalidOperationException("Call EnsurePrerequisite() first");
                if (IsAttached)
                    throw new InvalidOperationException("dotTrace is already attached");
                // No profiler is started and only the config is kept; the real Attach launches
                // dotTrace against this process.
                s_config = config ?? throw new ArgumentNullException(nameof(config));
                s_collectedMs.Clear();
            }
        }

        public static void StartCollectingData()
        {
            lock (s_lock)
            {
                RequireAttached();
                s_collecting ??= Stopwatch.StartNew();
            }
        }

        public static void StopCollectingData()
        {
            lock (s_lock)
            {
                RequireAttached();
                if (s_collecting == null)
                    return;
                s_collectedMs.Add(s_collecting.Elapsed.TotalMilliseconds);
                s_collecting = null;
            }
        }

        /// <summary>Writes the collected data as a snapshot file into the configured folder.</summary>
        public static void SaveData()
        {
            lock (s_lock)
            {
                RequireAttached();
                // A small JSON file of timings stands in for the .dtp snapshot the real profiler
                // writes.
                Directory.CreateDirectory(s_config.Directory);
                var path = Path.Combine(s_config.Directory, $"dotTrace-{Environment.ProcessId}-{++s_snapshotIndex}.dtp.json");
                File.WriteAllText(path, JsonConvert.SerializeObject(new
                {
                    processId = Environment.ProcessId,
                    timeline = s_config.TimelineProfiling,
                    collectedMilliseconds = s_collectedMs
                }));
                s_collectedMs.Clear();
            }
        }

        public static void DropData()
        {
            lock (s_lock)
            {
                RequireAttached();
                s_collectedMs.Clear();
            }
        }

        public static void Detach()
        {
            lock (s_lock)
            {
                RequireAttached();
                s_collecting = null;
                s_config = null;
            }
        }

        private static void RequireAttached()
        {
            if (!IsAttached)
                throw new InvalidOperationException("dotTrace is not attached");
        }
    }

    public static class DotMemory
    {
        public sealed class Config
        {
            internal string Directory = Path.GetTempPath();
            internal string LogLevel = "Info";

            public Config SaveToDir(string directory)
            {
                Directory = directory;
                return this;
            }

            public Config UseLogLevelVerbose()
            {
                LogLevel = "Verbose";
                return this;
            }

            public Config UseLogLevelTrace()
            {
                LogLevel = "Trace";
                return this;
            }
        }

        private static readonly object s_lock = new object();
        private static bool s_prerequisite;
        private static Config s_config;
        private static readonly List<object> s_snapshots = new List<object>();
        private static int s_workspaceIndex;

        public static bool IsAttached => s_config != null;

        public static void EnsurePrerequisite()
        {
            // As for dotTrace, nothing is downloaded here, unlike the real call.
            s_prerequisite = true;
        }

        public static void Attach(Config config)
        {
            lock (s_lock)
            {
                if (!s_prerequisite)
                    throw new InvalidOperationException("Call EnsurePrerequisite() first");
                if (IsAttached)
                    throw new InvalidOperationException("dotMemory is already attached");
                s_config = config ?? throw new ArgumentNullException(nameof(config));
                s_snapshots.Clear();
            }
        }

        public static void GetSnapshot(string name = null)
        {
            lock (s_lock)
            {
                if (!IsAttached)
                    throw new InvalidOperationException("dotMemory is not attached");
                s_snapshots.Add(TakeSnapshot(name));
            }
        }

        /// <summary>Detaches and writes the workspace holding the snapshots taken; returns its path.</summary>
        public static string Detach()
        {
            lock (s_lock)
            {
                if (!IsAttached)
                    throw new InvalidOperationException("dotMemory is not attached");
                var path = WriteWorkspace(s_config, s_snapshots);
                s_snapshots.Clear();
                s_config = null;
                return path;
            }
        }

        /// <summary>Attaches, takes one snapshot, detaches; returns the workspace path.</summary>
        public static string GetSnapshotOnce(Config config)
        {
            lock (s_lock)
            {
                if (!s_prerequisite)
                    throw new InvalidOperationException("Call EnsurePrerequisite() first");
                return WriteWorkspace(config, new List<object> { TakeSnapshot(null) });
            }
        }

        private static object TakeSnapshot(string name)
        {
            // Only the managed heap size is read, without forcing a collection; the real call
            // takes a full dotMemory snapshot of the process.
            return new { name, time = DateTime.UtcNow, totalMemoryBytes = GC.GetTotalMemory(false) };
        }

        private static string WriteWorkspace(Config config, List<object> snapshots)
        {
            Directory.CreateDirectory(config.Directory);
            var path = Path.Combine(config.Directory, $"dotMemory-{Environment.ProcessId}-{++s_workspaceIndex}.dmw.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(new { processId = Environment.ProcessId, logLevel = config.LogLevel, snapshots }));
            return path;
        }
    }
}
