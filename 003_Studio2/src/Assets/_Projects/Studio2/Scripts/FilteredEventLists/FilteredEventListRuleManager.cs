/*
 * Holds one shared rule instance per RuleType and pushes runtime dependencies into those
 * instances. The dictionary is built once when the class is first touched, so every caller that
 * looks up a RuleType gets the same object and any state pushed into it. UpdateUser and
 * SetDashboardAPI walk all values and hand their argument only to rules that declare the matching
 * interface. Rules that need a user hold none until UpdateUser runs.
 */
using JalvorixSession.models;
using StudioRuntimes.FileAPI.Dashboard;
using System.Collections.Generic;

using Rules = Studio2.Scripts.FilteredEventLists.Rules;

namespace Studio2.Scripts.FilteredEventLists
{
    public static class FilteredEventListRuleManager
    {
        /// <summary>
        /// The collection initializer calls Add, so a repeated RuleType key would throw during type
        /// initialization and make the whole class unusable. Subclass instances such as
        /// DashboardRecentEditedScenesRule inherit their parent's interfaces and are reached by the
        /// loops below as well.
        /// </summary>
        public static Dictionary<RuleType, FilteredEventListRuleObject> filterRules = new Dictionary<RuleType, FilteredEventListRuleObject>() {
            { RuleType.DashboardTeamCollaborators, new Rules.DashboardTeamCollaboratorsRule() },
            { RuleType.DashboardTeamProjects, new Rules.DashboardTeamProjectsRule() },
            { RuleType.DashboardTeamProjectScenes, new Rules.DashboardTeamProjectScenesRule() },
            { RuleType.RecentEditedScenes, new Rules.DashboardRecentEditedScenesRule() },
            { RuleType.SampleScenes, new Rules.DashboardSampleScenesRule() },

            { RuleType.ActorProfilesList, new Rules.ActorProfilePresetsListRule() },

            { RuleType.SceneHistoryListRule, new Rules.SceneHistoryListRule() },

            { RuleType.SyncPanelDashboardItems, new Rules.SyncPanelDashboardItemsRule() },
            { RuleType.SyncPanelSceneItems, new Rules.SyncPanelSceneItemsRule() },
            { RuleType.SyncPanelRemainingSceneItems, new Rules.SyncPanelRemainingSceneItemsRule() },

            { RuleType.LimitInstancedLibraryAssetElements, new Rules.LimitInstancedLibraryAssetElementsRule() },
            { RuleType.MaxInstancedLibraryPublisherElements, new Rules.MaxInstancedLibraryPublisherElementsRule() },
            { RuleType.MaxInstancedLibrarySearchParameterElements, new Rules.MaxInstancedLibrarySearchParameterElements() },
            { RuleType.MaxInstancedStringElements, new Rules.MaxInstancedStringElements() },

            { RuleType.MotionLibraryFilterOptionsList, new Rules.MotionLibraryFilterOptionsRule() },
            { RuleType.MotionLibraryFacets, new Rules.MotionLibraryFacetsRule() },

            { RuleType.HideSelectedTeam, new Rules.HideSelectedTeamRule() },
            { RuleType.SelectedTeam, new Rules.SelectedTeamRule() },

            { RuleType.WhatsNewEntriesRule, new Rules.WhatsNewEntriesRule() },

            { RuleType.NotificationsList, new Rules.NotificationsListRule() }
        };

        /// <summary>
        /// Rules without INeedStudioUserRule are skipped. Calling this again overwrites the user
        /// stored in each matching rule, which changes what later sorts and filters produce.
        /// </summary>
        public static void UpdateUser(StudioUser user)
        {
            foreach (FilteredEventListRuleObject rule in filterRules.Values)
            {
                if (rule is INeedStudioUserRule studioUserRule)
                {
                    studioUserRule.UpdateUser(user);
                }
            }
        }

        /// <summary>
        /// Every rule implementing INeedDashboardAPIRule receives the same API reference, and all
        /// other rules are left untouched.
        /// </summary>
        public static void SetDashboardAPI(IDashboardAPI dashboardAPI)
        {
            foreach (FilteredEventListRuleObject rule in filterRules.Values)
            {
                if (rule is INeedDashboardAPIRule dashboardAPIRule)
                {
                    dashboardAPIRule.SetDashboardAPI(dashboardAPI);
                }
            }
        }
    }
}
