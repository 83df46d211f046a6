/*
 * Holds a notification's text, kind, optional action label and callback, and persistence flag, all
 * fixed at construction.
 */
using System;

namespace Entities.Persistence.Notifications
{
    public class BaseNotification : INotification
    {
        public string Message { get; }
        public NotificationType Type { get; }
        public string ActionText { get; }
        public Action Action { get; }
        public bool IsPesistent { get; }

        /// <summary>
        /// Only the message is required; by default the notification is a plain, non-persistent
        /// message with no action.
        /// </summary>
        public BaseNotification(string message, NotificationType type = NotificationType.Message, string actionText = null,
            Action action = null, bool isPersistent = false)
        {
            Message = message;
            Type = type;
            ActionText = actionText;
            Action = action;
            IsPesistent = isPersistent;
        }
    }
}
