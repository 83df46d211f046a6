using Serilog;
using Object = UnityEngine.Object;

namespace Assets.Studio2.Scripts.Managers
{
    public static class UnityLoggerExtensions
    {
        /// <summary>
        /// Tags the events written through the returned logger with the Unity object they concern.
        /// </summary>
        public static ILogger WithUnityContext(this ILogger logger, Object context)
        {
            return logger.ForContext("UnityObject", context != null ? context.name : null);
        }
    }
}
