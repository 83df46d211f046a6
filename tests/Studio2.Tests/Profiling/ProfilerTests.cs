/*
 * Runs the MemoryProfiler and BenchmarkProfiler wrappers through their full lifecycle against one
 * temporary folder, and counts the workspace files each one leaves there. Every call runs for
 * real, because the test project defines the profiling symbol.
 */
using System.IO;
using Profiling;
using Profiling.Exceptions;
using Xunit;

namespace Studio2.Tests.Profiling
{
    // The test project defines DEBUG_PROFILE_ALL, so the profilers' [Conditional] calls are compiled in here.
    public class ProfilerTests
    {
        [Fact]
        public void Profiler_wrappers_attach_collect_and_write_their_snapshots_into_the_chosen_folder()
        {
            var folder = Directory.CreateTempSubdirectory("studio2-profiler").FullName;

            // Attaching before InitializeMemoryProfiler must throw the not-ready exception, so
            // initialization has to come first.
            Assert.Throws<ProfilerNotReadyException>(() => MemoryProfiler.Attach());
            MemoryProfiler.InitializeMemoryProfiler(folder);
            Assert.True(MemoryProfiler.isInitialized);
            Assert.False(MemoryProfiler.collectsAllocations);
            MemoryProfiler.Attach();
            MemoryProfiler.GetSnapshot("after start-up");
            MemoryProfiler.ForceGc();
            MemoryProfiler.Detach();
            MemoryProfiler.GetSnapshotOnce();
            var workspaces = Directory.GetFiles(folder, "dotMemory-*");
            // The labelled snapshot and the one-off snapshot taken after Detach give two dotMemory
            // files, and one of them carries the label text.
            Assert.Equal(2, workspaces.Length);
            Assert.Contains(workspaces, path => File.ReadAllText(path).Contains("after start-up"));

            BenchmarkProfiler.InitializeBenchmarkProfiler(folder);
            Assert.True(BenchmarkProfiler.isInitialized);
            BenchmarkProfiler.Attach();
            // A second Attach while already attached throws the same not-ready exception.
            Assert.Throws<ProfilerNotReadyException>(() => BenchmarkProfiler.Attach());
            BenchmarkProfiler.StartCollectingData();
            BenchmarkProfiler.StopCollectingData();
            BenchmarkProfiler.SaveData();
            BenchmarkProfiler.Detach();
            // The second Detach is expected not to throw, because any exception here fails the
            // test.
            BenchmarkProfiler.Detach();
            // One SaveData gives exactly one dotTrace file.
            Assert.Single(Directory.GetFiles(folder, "dotTrace-*"));
        }
    }
}
