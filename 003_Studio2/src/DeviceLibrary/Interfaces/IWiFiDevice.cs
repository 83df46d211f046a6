/*
 * A device reached over the network: its address, streamed sensor state, and flags for frame and
 * EMF errors.
 */
using System.Net;
using DeviceLibrary.WiFi;

namespace DeviceLibrary.Interfaces
{
    public interface IWiFiDevice : IDevice
    {
        IPAddress IPAddress { get; }
        SensorWifiData SensorWifiData { get; }
        bool HasDefinitionFrameError { get; }
        bool HasBadEmfResidualState { get; }

        bool IsDeviceServiceCompatible();
    }
}
