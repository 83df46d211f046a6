using System;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    /// <summary>
    /// A subscription of an action to a named keyboard shortcut; hand it back to unsubscribe.
    /// </summary>
    public class ShortcutSubscriptionToken
    {
        public string ActionName { get; }
        public Action Action { get; }

        public ShortcutSubscriptionToken(string actionName, Action action)
        {
            ActionName = actionName;
            Action = action;
        }
    }
}
