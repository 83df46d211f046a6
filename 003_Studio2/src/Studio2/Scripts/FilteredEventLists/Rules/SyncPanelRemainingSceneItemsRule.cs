using System.Collections.Generic;
using System.Linq;
using StudioRuntimes.Syncing;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// The scenes of the sync panel beyond the first <see cref="MaxInstancedElementsRuleGeneric{T}.MaxRangeValue"/>
    /// that the scene list shows: the ones summed up as remaining.
    /// </summary>
    public class SyncPanelRemainingSceneItemsRule : MaxInstancedElementsRuleGeneric<SyncedScene>
    {
        public override IEnumerable<SyncedScene> LimitList(IEnumerable<SyncedScene> listToLimit)
        {
            return ApplyMaxRange ? listToLimit.Skip(MaxRangeValue) : Enumerable.Empty<SyncedScene>();
        }
    }
}
