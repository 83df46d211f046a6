/*
 * Collects concrete profilers that each sample one runtime metric per Update call. Most are thin
 * subclasses that only pass a profiler category or marker name, and sometimes a sample size, to
 * shared base recorders. The GC collection counters feed cumulative per-generation counts, and the
 * two log counters each select a message type. FPSProfiler keeps its own ring buffer of frame
 * rates to derive average and low-percentile figures. TotalUsedMemoryProfiler also forwards each
 * sample to any open period statistics.
 */
using System;
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;

namespace DorvaTix.Profilers
{
    /// <summary>
    /// Reports the instantaneous frame rate as its current value and derives the average, 1% low
    /// and 0.1% low from the most recent samples, up to the buffer capacity.
    /// </summary>
    public class FPSProfiler : IStudioProfiler<double>
    {
        public static int DEFAULT_SAMPLE_SIZE = 1024;

        private short[] m_fpsSamples;
        private short[] m_fpsSamplesSorted;
        public short m_fpsSamplesCapacity { get; private set; }
        /// <summary>
        /// Both constructors reach the int overload, which replaces these initial values with
        /// counts derived from the capacity.
        /// </summary>
        private short m_onePercentSamples = 10;
        private short m_zero1PercentSamples = 1;
        private short m_fpsSamplesCount;
        private short m_indexSample;
        private float m_unscaledDeltaTime;
        public short CurrentFPS { get; private set; }
        public short AverageFPS { get; private set; }
        public short OnePercentFPS { get; private set; }
        public short Zero1PercentFps { get; private set; }
        public double currentValue => CurrentFPS;

        public FPSProfiler() : this(DEFAULT_SAMPLE_SIZE)
        {
        }
        public FPSProfiler(int noSamples)
        {
            // Capacity, count and index are all shorts, so the sample size must stay within short
            // range.
            m_fpsSamplesCapacity = (short)noSamples;
            m_fpsSamples = new short[m_fpsSamplesCapacity];
            m_fpsSamplesSorted = new short[m_fpsSamplesCapacity];

            // Example: the default 1024 samples give 10 samples for the 1% low and 1 for the 0.1%
            // low, by integer division.
            m_onePercentSamples = (short)(m_fpsSamplesCapacity / 100);
            m_zero1PercentSamples = (short)(m_fpsSamplesCapacity / 1000);
        }

        public void Dispose()
        {
        }

        public void Update()
        {
            m_unscaledDeltaTime = Time.unscaledDeltaTime;
            // The frame rate is the rounded inverse of the unscaled frame time; for example, 0.02
            // s gives 50.
            CurrentFPS = (short)(Mathf.RoundToInt(1f / m_unscaledDeltaTime));

            UInt32 total = 0;
            m_fpsSamples[m_indexSample] = CurrentFPS;
            m_indexSample++;
            // The buffer is a ring: the write index wraps to 0 after the last slot, so once the
            // buffer is full the oldest sample is overwritten.
            if (m_indexSample >= m_fpsSamplesCapacity)
            {
                m_indexSample = 0;
            }
            if (m_fpsSamplesCount < m_fpsSamplesCapacity)
            {
                m_fpsSamplesCount += 1;
            }

            // Before the first wrap, the filled slots are exactly 0 through count-1; after it,
            // count equals capacity, so the sum covers only written samples.
            for (var i = 0; i < m_fpsSamplesCount; i++)
            {
                total += (UInt32)m_fpsSamples[i];
            }
            AverageFPS = (short)((float)total / m_fpsSamplesCount);
            // The whole array is copied and sorted in ascending order; slots never written hold 0
            // and sort to the front.
            m_fpsSamples.CopyTo(m_fpsSamplesSorted, 0);
            Array.Sort(m_fpsSamplesSorted, (x, y) => x.CompareTo(y));

            var zero1PercentFpsSet = false;
            var totalOnePercentFps = (UInt32)0;
            var min0_1Index = m_fpsSamplesCount < m_zero1PercentSamples ? m_fpsSamplesCount : m_zero1PercentSamples;
            var minIndex = m_fpsSamplesCount < m_onePercentSamples ? m_fpsSamplesCount : m_onePercentSamples;
            
            // Starting at capacity minus count skips those leading unwritten zeros, so the loop
            // walks the lowest minIndex real samples. Example: with a full 1024-sample buffer, it
            // visits indices 0 through 9, the ten slowest frames.
            for (var i = (short)(m_fpsSamplesCapacity - m_fpsSamplesCount); i < (short)(m_fpsSamplesCapacity - m_fpsSamplesCount) + minIndex; i++)
            {
                totalOnePercentFps += (UInt16)m_fpsSamplesSorted[i];

                if ((!zero1PercentFpsSet) && (i >= min0_1Index-1))
                {
                    zero1PercentFpsSet = true;
                    // With the default sizes and a full buffer, this fires on the first iteration
                    // and gives the single slowest frame.
                    Zero1PercentFps = (short)((float)totalOnePercentFps / m_zero1PercentSamples);
                }
            }
            // Example: if the ten slowest samples are 30 through 39, they sum to 345, and 345
            // divided by 10 truncates to 34.
            OnePercentFPS = (short)((float)totalOnePercentFps / m_onePercentSamples);
        }
    }

    public class GCCollectGen0AmountProfiler : BaseOneValueCountProfiler<int>
    {
        public override void Dispose()
        {
        }

        public override void Update()
        {
            // GC.CollectionCount returns the cumulative number of generation 0 collections since
            // the process started, so each sample is a running total rather than a per-frame
            // delta.
            WriteNextSample(GC.CollectionCount(0));
        }
    }

    public class GCCollectGen1AmountProfiler : BaseOneValueCountProfiler<int>
    {
        public override void Dispose()
        {
        }

        public override void Update()
        {
            WriteNextSample(GC.CollectionCount(1));
        }
    }

    public class GCCollectGen2AmountProfiler : BaseOneValueCountProfiler<int>
    {
        public override void Dispose()
        {
        }

        public override void Update()
        {
            WriteNextSample(GC.CollectionCount(2));
        }
    }

    public class GCCollectTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public GCCollectTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        {
        }

        public GCCollectTimeProfiler(int sampleSize) : base("GC", "GC.Collect",
            sampleSize)
        {
        }
    }

    public class GCReservedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public GCReservedMemoryProfiler() : base(ProfilerCategory.Memory, "GC Reserved Memory")
        {
        }
    }

    public class GCUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public GCUsedMemoryProfiler() : base(ProfilerCategory.Memory, "GC Used Memory")
        {
        }
    }

    public class LogMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Log;

        public LogMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }

    public class MainThreadTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public MainThreadTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        {
        }

        public MainThreadTimeProfiler(int sampleSize) : base(ProfilerCategory.Internal, "Main Thread",
            sampleSize)
        {
        }
    }

    public class PlayerLoopTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public PlayerLoopTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        {
        }

        public PlayerLoopTimeProfiler(int sampleSize) : base("PlayerLoop", "PlayerLoop",
            sampleSize)
        {
        }
    }

    public class SetPassCallsCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public SetPassCallsCountProfiler() : base(ProfilerCategory.Render, "SetPass Calls Count")
        {
        }
    }

    public class SystemUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public SystemUsedMemoryProfiler() : base(ProfilerCategory.Memory, "System Used Memory")
        {
        }
    }

    public class TotalReservedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public TotalReservedMemoryProfiler() : base(ProfilerCategory.Memory, "Total Reserved Memory")
        {
        }
    }

    public class TotalUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        /// <summary>
        /// Holds the statistics objects handed out by StartNewCollection; each one receives every
        /// sample written while it is registered.
        /// </summary>
        List<SampleStatistics> periodStatistics = new List<SampleStatistics>();

        public TotalUsedMemoryProfiler() : base(ProfilerCategory.Memory, "Total Used Memory")
        {
        }

        /// <summary>
        /// Keeps the base behaviour, then feeds the same sample to each open period collection.
        /// </summary>
        protected override void WriteNextSample(long sample)
        {
            base.WriteNextSample(sample);
            for (int i = 0; i < periodStatistics.Count; i++)
            {
                periodStatistics[i].Update(sample);
            }
        }

        /// <summary>
        /// The caller keeps the returned object and passes it to EndCollection to stop it receiving
        /// samples.
        /// </summary>
        public SampleStatistics StartNewCollection()
        {
            SampleStatistics sampleStatistic = new SampleStatistics();
            periodStatistics.Add(sampleStatistic);
            return sampleStatistic;
        }

        public void EndCollection(SampleStatistics periodStatistic)
        {
            periodStatistics.Remove(periodStatistic);
        }
    }

    public class TrianglesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public TrianglesCountProfiler() : base(ProfilerCategory.Render, "Triangles Count")
        {
        }
    }

    public class VerticesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public VerticesCountProfiler() : base(ProfilerCategory.Render, "Vertices Count")
        {
        }
    }

    public class WarningMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Warning;

        public WarningMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
