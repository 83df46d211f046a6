using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Entities.Abstractions.Remote
{
    /// <summary>
    /// The remote apps detected on the network and their pairing with this Studio.
    /// </summary>
    public interface IRemoteApiDeviceManager
    {
        event EventHandler<DeviceConnectionUpdateArgs> onDeviceConnected;
        event EventHandler<DeviceConnectionUpdateArgs> onDeviceDisconnected;

        bool HasDetectedDevices();
        IEnumerable<IJalvorixGenericDevice> GetDevices();
        Task PairDevice(IJalvorixGenericDevice device, string apiKey, string userId);
    }
}
