namespace Entities.Persistence.Notifications
{
    /// <summary>
    /// Kind of a notification; the notification view picks its look by the value's number.
    /// </summary>
    public enum NotificationType
    {
        Message,
        Success,
        Warning,
        Error,
        Alert,
        GENERIC_NOTIFICATION_DARK
    }
}
