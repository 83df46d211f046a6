using System.Collections.Generic;

namespace DeviceLibrary.Interfaces
{
    /// <summary>
    /// A connection's device manager (USB, Wi-Fi): the devices connected through it.
    /// </summary>
    public interface IDeviceManager
    {
        IEnumerable<IDevice> GetDevices();
    }
}
