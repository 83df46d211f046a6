// Stand-in for Unity's UnityEngine.Time (UnityEngine.CoreModule): values follow the frames run by UnityPlayerLoop.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        /// <summary>
        /// The clock starts when this class is initialised, not at player start-up as in Unity.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
    }
}
