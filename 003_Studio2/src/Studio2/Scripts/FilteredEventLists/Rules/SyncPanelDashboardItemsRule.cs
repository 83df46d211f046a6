using StudioRuntimes.Syncing;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Dashboard items being synced, in the order the sync reports them.
    /// </summary>
    public class SyncPanelDashboardItemsRule : MaxInstancedElementsRuleGeneric<SyncingDashboardItem>
    {
    }
}
