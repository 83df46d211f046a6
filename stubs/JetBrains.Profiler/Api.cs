// Stand-in for JetBrains' profiler API (NuGet JetBrains.Profiler.Api, namespace JetBrains.Profiler.Api): the feature
// queries and commands the program sends to an attached dotTrace/dotMemory. The state comes from the self-API stand-in.
using System;

namespace JetBrains.Profiler.Api
{
    [Flags]
    public enum MeasureFeatures
    {
        None = 0,
        Ready = 1,
        Active = 2
    }

    [Flags]
    public enum MemoryFeatures
    {
        None = 0,
        Ready = 1,
        CollectAllocations = 2
    }

    public static class MeasureProfiler
    {
        public static MeasureFeatures GetFeatures()
        {
            return SelfApi.DotTrace.IsAttached ? MeasureFeatures.Ready | MeasureFeatures.Active : MeasureFeatures.None;
        }
    }

    public static class MemoryProfiler
    {
        public static bool IsCollectingAllocations { get; private set; }

        public static MemoryFeatures GetFeatures()
        {
            return SelfApi.DotMemory.IsAttached ? MemoryFeatures.Ready | MemoryFeatures.CollectAllocations : MemoryFeatures.None;
        }

        public static void CollectAllocations(bool enable)
        {
            IsCollectingAllocations = enable && SelfApi.DotMemory.IsAttached;
        }

        public static void ForceGc()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
