// Stand-in for Unity's profiler API (Unity.Profiling, UnityEngine.CoreModule): ProfilerCategory and ProfilerRecorder.
// A recorder takes one sample at the end of every frame: the frame's duration for the "Main Thread" and "PlayerLoop"
// markers, the process's memory figures for the memory counters, and 0 for rendering counters and markers (nothing is
// drawn) and for GC.Collect.
using System;
using System.Collections.Generic;

namespace Unity.Profiling
{
    public readonly partial struct ProfilerCategory
    {
        public ProfilerCategory(string categoryName)
        {
            Name = categoryName;
        }

        public string Name { get; }

        public static ProfilerCategory Render => new ProfilerCategory("Render");

        public static ProfilerCategory Memory => new ProfilerCategory("Memory");

        public static ProfilerCategory Internal => new ProfilerCategory("Internal");

        public override string ToString() => Name;
    }

    public readonly partial struct ProfilerRecorderSample
    {
        internal ProfilerRecorderSample(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }

    public partial struct ProfilerRecorder : IDisposable
    {
        private static readonly List<Samples> running = new List<Samples>();
        private readonly Samples samples;

        private sealed class Samples
        {
            internal readonly string statName;
            internal readonly int capacity;
            internal readonly Queue<long> values = new Queue<long>();

            internal Samples(string statName, int capacity)
            {
                this.statName = statName;
                this.capacity = Math.Max(1, capacity);
            }
        }

        private ProfilerRecorder(Samples samples)
        {
            this.samples = samples;
        }

        /// <summary>
        /// The category is ignored in this stub and only statName picks the figure, while Unity
        /// uses both to find the marker or counter.
        /// </summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1)
        {
            Samples samples = new Samples(statName, capacity);
            running.Add(samples);
            return new ProfilerRecorder(samples);
        }

        public int Count => samples?.values.Count ?? 0;

        public long LastValue
        {
            get
            {
                long last = 0;
                if (samples != null)
                {
                    foreach (long value in samples.values)
                    {
                        last = value;
                    }
                }
                return last;
            }
        }

        public ProfilerRecorderSample GetSample(int index)
        {
            int i = 0;
            foreach (long value in samples.values)
            {
                if (i++ == index)
                {
                    return new ProfilerRecorderSample(value);
                }
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public void Dispose()
        {
            if (samples != null)
            {
                running.Remove(samples);
            }
        }

        /// <summary>
        /// These memory figures come from the .NET runtime and the process working set, so they
        /// will not match what Unity's own allocators report in a player.
        /// </summary>
        private static long Measure(string statName, long frameNanoseconds)
        {
            switch (statName)
            {
                case "Main Thread":
                case "PlayerLoop":
                    return frameNanoseconds;
                case "GC Used Memory":
                    return GC.GetTotalMemory(false);
                case "GC Reserved Memory":
                    return GC.GetGCMemoryInfo().HeapSizeBytes;
                case "Total Reserved Memory":
                    return GC.GetGCMemoryInfo().TotalCommittedBytes;
                case "System Used Memory":
                case "Total Used Memory":
                    return Environment.WorkingSet;
                default:
                    return 0;
            }
        }

        /// <summary>Called by the frame loop at the end of each frame with the frame's duration.</summary>
        internal static void EndFrame(long frameNanoseconds)
        {
            foreach (Samples samples in running)
            {
                samples.values.Enqueue(Measure(samples.statName, frameNanoseconds));
                while (samples.values.Count > samples.capacity)
                {
                    samples.values.Dequeue();
                }
            }
        }
    }
}
