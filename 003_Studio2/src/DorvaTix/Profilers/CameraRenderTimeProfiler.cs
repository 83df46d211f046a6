/*
 * Times the Render-category "Camera.Render" profiler marker through the shared recorder base,
 * passing DEFAULT_SAMPLE_SIZE as its sample size.
 */
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class CameraRenderTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        /// <summary>
        /// Read at each construction, so changing this value affects only instances created
        /// afterwards.
        /// </summary>
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public CameraRenderTimeProfiler() : base(ProfilerCategory.Render, "Camera.Render", DEFAULT_SAMPLE_SIZE)
        {
        }
    }
}
