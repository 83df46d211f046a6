/*
 * A connected suit: its glove-ready flag, the gloves integrated into it, and whether boost mode is
 * supported and on.
 */
using System.Threading.Tasks;

namespace DeviceLibrary.Interfaces
{
    public interface ISmartsuitProDevice : IDevice
    {
        bool IsGloveReadySuit { get; }
        IIntegratedSmartgloveDevice ConnectedGloveLeft { get; }
        IIntegratedSmartgloveDevice ConnectedGloveRight { get; }
        bool SupportsBoostMode { get; }
        bool IsBoostModeEnabled { get; }

        Task SetBoostModeEnabled(bool enabled);
    }
}
