namespace Studio2.Scripts.Views.Notifications
{
    /// <summary>
    /// Notifications that stay until their cause is gone; at most one of each is shown.
    /// </summary>
    public enum PersistentNotifications
    {
        BAD_EMF_RESIDUAL_STATE,
        DEVICE_WIFI_SETUP
    }
}
