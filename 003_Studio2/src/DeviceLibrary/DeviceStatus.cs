namespace DeviceLibrary
{
    /// <summary>
    /// The state a device is shown with, in order of precedence.
    /// </summary>
    public enum DeviceStatus
    {
        DISCONNECTED = 0,
        INITIALIZING = 1,
        FIRMWARE_ERROR = 2,
        FIRMWARE_OUTDATED = 3,
        HUB_UPDATE_AVAILABLE = 4,
        CONNECTED = 5,
    }
}
