namespace DeviceLibrary.Interfaces
{
    /// <summary>
    /// A Smartglove powered by and streaming through a glove-ready Smartsuit Pro.
    /// </summary>
    public interface IIntegratedSmartgloveDevice : ISmartgloveDevice
    {
        ISmartsuitProDevice ParentSmartsuitPro { get; }
    }
}
