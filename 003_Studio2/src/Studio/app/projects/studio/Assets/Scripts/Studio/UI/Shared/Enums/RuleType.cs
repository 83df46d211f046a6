/*
 * Serializable enum naming rule kinds for filtered event lists; most members carry explicit
 * integer values.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Studio2.Scripts.FilteredEventLists
{
    [System.Serializable]
    public enum RuleType
    {
        /// <summary>
        /// NoRule is 0, and the four members after it take implicit values 1 through 4.
        /// </summary>
        NoRule,
        DashboardTeamCollaborators,
        DashboardTeamProjects,
        DashboardTeamProjectScenes,
        SelectedTeam,
        /// <summary>
        /// Unity stores serialized enum fields by integer value, so changing any number here alters
        /// what saved data resolves to.
        /// </summary>
        HideSelectedTeam = 8,
        RecentEditedScenes = 9,
        MotionLibraryFacets = 10,
        LimitInstancedLibraryAssetElements = 13,
        MaxInstancedLibraryPublisherElements = 14,
        MaxInstancedStringElements = 15,
        ActorProfilesList = 16,
        MotionLibraryFilterOptionsList = 17,
        MaxInstancedLibrarySearchParameterElements = 18,
        SyncPanelDashboardItems = 19,
        SyncPanelSceneItems = 21,
        /// <summary>
        /// Declared after SyncPanelSceneItems yet numbered 20, so declaration order does not follow
        /// numeric order.
        /// </summary>
        SyncPanelRemainingSceneItems = 20,
        SampleScenes = 22,
        ManuallySetFilterRule = 23,
        WhatsNewEntriesRule = 25,
        SceneHistoryListRule = 26,
        NotificationsList = 27,
        FilteredListUnitTestsRule= 10000,
    }
}
