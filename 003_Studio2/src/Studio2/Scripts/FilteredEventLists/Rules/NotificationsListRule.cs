using System.Collections.Generic;
using System.Linq;
using Entities.Persistence.Notifications;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Notifications with the persistent ones first, each group in the order they came.
    /// </summary>
    public class NotificationsListRule : MaxInstancedElementsRuleGeneric<INotification>
    {
        public override IEnumerable<INotification> SortList(IEnumerable<INotification> listToSort)
        {
            return listToSort.OrderBy(x => x.IsPesistent ? 0 : 1);
        }
    }
}
