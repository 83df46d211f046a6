/*
 * Wraps dotMemory self-profiling so the program can take memory snapshots of itself.
 * InitializeMemoryProfiler makes sure the tool is present, builds a fresh shared DotMemory config
 * with log level and snapshot directory, and turns allocation collection on when the running
 * profiler reports support for it. Attach, Detach, ForceGc, GetSnapshotOnce and GetSnapshot all
 * call CheckIfInitialized first, so using them before initialization throws
 * ProfilerNotReadyException. SaveToDir changes the directory on that same config for later Attach
 * or GetSnapshotOnce calls.
 */
using Entities.Abstractions.Helper;
using JetBrains.Profiler.Api;
using JetBrains.Profiler.SelfApi;
using Profiling.Exceptions;
using System.Diagnostics;

namespace Profiling
{
    /// <summary>
    /// Reference:
    /// https://www.jetbrains.com/help/profiler/Profiling_Guidelines__Use_API_to_Measure_Methods_Separately.html
    /// </summary>
    public static class MemoryProfiler
    {
        /// <summary>
        /// Replaced with a new instance on every InitializeMemoryProfiler call, so settings from an
        /// earlier call are not kept.
        /// </summary>
        private static DotMemory.Config config = new DotMemory.Config();

        #region Getters

        public static bool isInitialized { get; private set; }
        /// <summary>
        /// True only after an initialization that found CollectAllocations among the profiler's
        /// features.
        /// </summary>
        public static bool collectsAllocations { get; private set; }
        #endregion

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void InitializeMemoryProfiler(string dirToSaveSnapshots, bool useVerbose = true, bool useTrace = false)
        {
            DotMemory.EnsurePrerequisite();

            isInitialized = true;

            // Starts from a clean config so repeated initialization does not keep the previous log
            // level or directory.
            config = new DotMemory.Config();

            // useVerbose defaults to true, so verbose logging is on unless the caller passes
            // false.
            if (useVerbose)
                config.UseLogLevelVerbose();
            if (useTrace)
                config.UseLogLevelTrace();

            config.SaveToDir(dirToSaveSnapshots);
            // Fully qualified because this class has the same name as the JetBrains API class.
            var features = JetBrains.Profiler.Api.MemoryProfiler.GetFeatures();
            if (features.HasFlag(MemoryFeatures.CollectAllocations))
            {
                JetBrains.Profiler.Api.MemoryProfiler.CollectAllocations(true);
                collectsAllocations = true;
            }
            else
                JetBrains.Profiler.Api.MemoryProfiler.CollectAllocations(false);
        }

        //It helps not exporting the config.SaveToDir(directory) each time
        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void SaveToDir(string directory)
        {
            config.SaveToDir(directory);
        }

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void Attach()
        {
            CheckIfInitialized();

            //The config contains the information about:
            //Snapshothot name, directory to save, etc.
            DotMemory.Attach(config);
        }

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void Detach()
        {
            CheckIfInitialized();
            // DotMemory.Detach returns the path of the snapshot it saved, which is then logged.
            var snapshotSavedFilePath = DotMemory.Detach();
            Logger.Log("Detach saved file at " + snapshotSavedFilePath);
        }


        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void ForceGc()
        {
            CheckIfInitialized();
            JetBrains.Profiler.Api.MemoryProfiler.ForceGc();
        }

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void GetSnapshotOnce()
        {
            CheckIfInitialized();
            // Uses the shared config, so the snapshot goes to the directory set by initialization
            // or by SaveToDir.
            var snapshotSavedFilePath = DotMemory.GetSnapshotOnce(config);
            Logger.Log("SnapshotOnce saved file at " + snapshotSavedFilePath);
        }

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        public static void GetSnapshot(string name = null)
        {
            CheckIfInitialized();

            DotMemory.GetSnapshot(name);
        }

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        static void EnsurePrerequisite()
            => DotMemory.EnsurePrerequisite();

        private static void CheckIfInitialized()
        {
            // Shared guard for every operation that needs the config set up by
            // InitializeMemoryProfiler.
            if (!isInitialized) throw new ProfilerNotReadyException("Run InitializeMemoryProfiler() first");
        }
    }
}
