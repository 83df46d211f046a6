using System;
using System.Threading.Tasks;

namespace Entities.Abstractions.Remote
{
    /// <summary>
    /// A remote app (the Face Capture phone app) that can be paired with this Studio.
    /// </summary>
    public interface IJalvorixGenericDevice
    {
        event EventHandler<PairEventArgs> onDevicePairRequestReceived;
        event EventHandler<PairEventArgs> onDevicePaired;
        event EventHandler<PairEventArgs> onDevicePairRequestDenied;
        event EventHandler<PairEventArgs> onDeviceUnpaired;

        string deviceId { get; }
        string deviceName { get; }
        bool isPaired { get; }

        Task UnPairDevice();
    }
}
