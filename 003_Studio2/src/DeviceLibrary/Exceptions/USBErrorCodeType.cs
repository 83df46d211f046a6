namespace DeviceLibrary.Exceptions
{
    /// <summary>
    /// The kind of USB command that failed.
    /// </summary>
    public enum USBErrorCodeType
    {
        Command = 0,
        Firmware = 1,
        Network = 2,
    }
}
