/*
 * Keeps one process-wide notification list behind the static notifier. The Log overloads write
 * each notification to the log, at a level set by its kind, and then append it to that list.
 * RemoveNotification takes a notification out again.
 */
using System;
using Entities.Abstractions.Generics;
using Serilog;
using Serilog.Events;

namespace Entities.Persistence.Notifications
{
    /// <summary>
    /// The program's notifications: every logged notification is written to the log and added to
    /// <see cref="notifier"/>'s list, which the notification panel shows.
    /// </summary>
    public class NotificationSystem : INotificationSystem
    {
        private static readonly ILogger s_logger = Entities.Abstractions.Helper.Logger.GetLogger<NotificationSystem>();

        public static INotificationSystem notifier { get; } = new NotificationSystem();

        public EventList<INotification> Notifications { get; } = new EventList<INotification>();

        public static void Log(string message, NotificationType type = NotificationType.Message, string actionText = null,
            Action action = null)
        {
            // Notifications built here are never persistent, because isPersistent is left at its
            // false default.
            Log(new BaseNotification(message, type, actionText, action));
        }

        public static void Log(INotification notification)
        {
            // Warnings and alerts both log as Warning and errors as Error; Success, Message and
            // every other kind log as Information.
            var level = notification.Type switch
            {
                NotificationType.Error => LogEventLevel.Error,
                NotificationType.Warning or NotificationType.Alert => LogEventLevel.Warning,
                _ => LogEventLevel.Information
            };
            s_logger.Write(level, "Notification: {Message}", notification.Message);
            notifier.Notifications.Add(notification);
        }

        public static void RemoveNotification(INotification notification)
        {
            notifier.Notifications.Remove(notification);
        }
    }
}
