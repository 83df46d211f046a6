/*
 * Exposes the list of notifications a notification system holds.
 */
using Entities.Abstractions.Generics;

namespace Entities.Persistence.Notifications
{
    public interface INotificationSystem
    {
        EventList<INotification> Notifications { get; }
    }
}
