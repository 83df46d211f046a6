using Serilog;

namespace Assets.Studio2.Scripts.Managers
{
    public static class UnityLoggerExtensions
    {
        /// <summary>
        /// Adds the Unity object an event is about (its name and type) to the events written through the returned logger.
        /// </summary>
        public static ILogger WithUnityContext(this ILogger logger, UnityEngine.Object context)
        {
            if (context == null)
            {
                return logger;
            }
            return logger
                .ForContext("UnityObject", context.name)
                .ForContext("UnityObjectType", context.GetType().Name);
        }
    }
}
