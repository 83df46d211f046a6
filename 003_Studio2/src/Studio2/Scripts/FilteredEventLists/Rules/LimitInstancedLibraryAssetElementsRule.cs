using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    /// <summary>
    /// Motion-library asset tiles in the order the search returned them, at most as many as fit.
    /// </summary>
    public class LimitInstancedLibraryAssetElementsRule : MaxInstancedElementsRuleGeneric<MotionLibraryAssetViewData>
    {
    }
}
