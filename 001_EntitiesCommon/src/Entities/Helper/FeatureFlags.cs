/*
 * Holds feature switches. The three nested groups cache their flags in static properties, which
 * stay false until SetEnabled is called with a settings source. UIFlags builds a new list on every
 * read, and each flag in it is checked only when IsEnabled is called. Names passed to FromSettings
 * get the "FeatureFlags." prefix and are read from SettingsManager.Current on each check, so they
 * follow settings changes without any SetEnabled call.
 */
using Jalvorix.Configuration;

namespace Entities.Helper
{
    /// <summary>
    /// Feature switches read from the settings ("FeatureFlags.*" keys).
    /// </summary>
    public static class FeatureFlags
    {
        public static class NewSyncingFramework
        {
            public static bool IsEnabled { get; private set; }

            /// <summary>
            /// Reads the value once per call, so the cached flag does not follow later settings
            /// changes until SetEnabled runs again.
            /// </summary>
            public static void SetEnabled(ISettings settings)
            {
                IsEnabled = settings.GetValue("FeatureFlags.NewSyncingFramework.IsEnabled", false);
            }
        }

        public static class TeamSharedScenes
        {
            public static bool UseOpenSceneAsViewer { get; private set; }

            public static void SetEnabled(ISettings settings)
            {
                UseOpenSceneAsViewer = settings.GetValue("FeatureFlags.TeamSharedScenes.UseOpenSceneAsViewer", false);
            }
        }

        public static class EntitiesResilience
        {
            public static bool AlwaysThrowFromAppsync { get; private set; }
            public static bool UseAppsyncLevelPolicies { get; private set; }
            public static bool LogRequestTimes { get; private set; }

            /// <summary>
            /// All three resilience flags are refreshed together from the same settings source.
            /// </summary>
            public static void SetEnabled(ISettings settings)
            {
                AlwaysThrowFromAppsync = settings.GetValue("FeatureFlags.EntitiesResilience.AlwaysThrowFromAppsync", false);
                UseAppsyncLevelPolicies = settings.GetValue("FeatureFlags.EntitiesResilience.UseAppsyncLevelPolicies", false);
                LogRequestTimes = settings.GetValue("FeatureFlags.EntitiesResilience.LogRequestTimes", false);
            }
        }

        /// <summary>
        /// The flags a UI element can be shown or hidden by (FeatureFlagBehaviour), each read when asked.
        /// </summary>
        public static FeatureFlagForUI[] UIFlags => new[]
        {
            new FeatureFlagForUI("NewSyncingFramework", () => NewSyncingFramework.IsEnabled),
            new FeatureFlagForUI("TeamSharedScenes.UseOpenSceneAsViewer", () => TeamSharedScenes.UseOpenSceneAsViewer),
            FromSettings("ShowGenericEntities"),
            FromSettings("HierarchyVisualizer"),
            FromSettings("UseCrossSceneExports"),
            FromSettings("DoRootAlignmentToCoilSpace")
        };

        private static FeatureFlagForUI FromSettings(string name)
        {
            // The lambda reads settings on every IsEnabled call, unlike the cached nested flags;
            // for example, "UseCrossSceneExports" reads the key
            // "FeatureFlags.UseCrossSceneExports".
            return new FeatureFlagForUI(name, () => SettingsManager.Current.GetValue("FeatureFlags." + name, false));
        }
    }
}
