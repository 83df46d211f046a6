/*
 * Orders team collaborators so the stored user comes first, and overrides MaxRangeValue to 5 for
 * the inherited limiting.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardTeamCollaboratorsRule :
        MaxInstancedElementsRuleGeneric<StudioUser>,
        INeedStudioUserRule
    {
        public override int MaxRangeValue { get => 5; }

        private StudioUser _studioUser;

        public void UpdateUser(StudioUser user)
        {
            this._studioUser = user;
        }

        public override IEnumerable<StudioUser> SortList(IEnumerable<StudioUser> listToSort)
        {
            // A row whose userId matches the stored user gets key 0 and sorts before all others,
            // which get 1. Ties are ordered by displayName, or by email when HasName is false.
            return listToSort
                .OrderBy(x => x.userId == _studioUser?.userId ? 0 : 1)
                .ThenBy(x => x.HasName() ? x.displayName : x.email);
        }
    }
}
