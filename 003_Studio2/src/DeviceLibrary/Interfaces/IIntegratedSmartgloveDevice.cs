namespace DeviceLibrary.Interfaces
{
    /// <summary>
    /// A Smartglove powered by and streaming through a glove-ready Smartsuit Pro (over the suit's Wi-Fi link).
    /// </summary>
    public interface IIntegratedSmartgloveDevice : ISmartgloveDevice, IWiFiDevice
    {
        ISmartsuitProDevice ParentSmartsuitPro { get; }
    }
}
