/*
 * Wraps dotTrace self-profiling so the program can profile its own performance.
 * InitializeBenchmarkProfiler fills one shared static DotTrace config, which Attach later passes
 * to the profiler, so initialization has to come first for the save directory to apply. The
 * methods Attach, StartCollectingData, StopCollectingData, SaveData, Detach and DropData are thin
 * passes to DotTrace. Calls to each conditional method are dropped unless the calling code defines
 * DEBUG_PROFILE_PERFORMANCE or DEBUG_PROFILE_ALL.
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
    public static class BenchmarkProfiler
    {
        /// <summary>
        /// One config per process, written by InitializeBenchmarkProfiler and read by Attach.
        /// </summary>
        private static DotTrace.Config config = new DotTrace.Config();
        /// <summary>
        /// Set to true by InitializeBenchmarkProfiler and never reset; nothing in this class reads
        /// it.
        /// </summary>
        public static bool isInitialized { get; private set; }

        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void InitializeBenchmarkProfiler(string directory, bool useTimelineProfiling = false)
        {
            // Runs before the config is touched, so the dotTrace tool is in place before Attach
            // tries to start it.
            DotTrace.EnsurePrerequisite();
            isInitialized = true;
            config.SaveToDir(directory);
            // Timeline profiling is switched on only on request; otherwise the config keeps its
            // default profiling type.
            if (useTimelineProfiling)
                config.UseTimelineProfilingType(useTimelineProfiling);
            Logger.Log("Files will be saved in " + directory + ".");
        }

        #region Attaching/Detaching Profiling

        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void Attach()
        {
            if (MeasureProfiler.GetFeatures().HasFlag(MeasureFeatures.Ready)) throw new ProfilerNotReadyException();
            DotTrace.Attach(config);
        }

        /// <summary>
        /// StartCollectingData and StopCollectingData bracket the code being measured, after
        /// Attach.
        /// </summary>
        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void StartCollectingData()
            => DotTrace.StartCollectingData();

        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void StopCollectingData()
            => DotTrace.StopCollectingData();
        
        //-----------------------
        //Keeping it similar to others
        //When used, that the normal semantics of StopCollectingData(); SaveData(); Detach(); DropData();
        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void SaveData()
            => DotTrace.SaveData();

        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void Detach()
        {
            // Returns quietly when no profiling session is active, so a Detach without a matching
            // Attach does nothing.
            if (!MeasureProfiler.GetFeatures().HasFlag(MeasureFeatures.Active)) return;
            DotTrace.Detach();
        }
        //-----------------------

        [Conditional("DEBUG_PROFILE_PERFORMANCE"), Conditional("DEBUG_PROFILE_ALL")]
        public static void DropData()
            => DotTrace.DropData();

            #endregion

        [Conditional("DEBUG_PROFILE_MEMORY"), Conditional("DEBUG_PROFILE_ALL")]
        static void EnsurePrerequisite()
            => DotTrace.EnsurePrerequisite();
    }
}
