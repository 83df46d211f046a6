using StudioRuntimes.Syncing;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Scenes of the sync panel, in the order the sync reports them.
    /// </summary>
    public class SyncPanelSceneItemsRule : MaxInstancedElementsRuleGeneric<SyncedScene>
    {
    }
}
