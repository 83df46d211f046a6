/*
 * Describes a notification: its message, kind, optional action label and callback, and whether it
 * persists.
 */
using System;

namespace Entities.Persistence.Notifications
{
    public interface INotification
    {
        string Message { get; }
        NotificationType Type { get; }
        string ActionText { get; }
        Action Action { get; }
        bool IsPesistent { get; }
    }
}
