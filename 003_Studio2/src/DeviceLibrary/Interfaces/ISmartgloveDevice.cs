/*
 * Adds an EMF reset to a connected glove's device and glove members.
 */
using System.Threading.Tasks;

namespace DeviceLibrary.Interfaces
{
    public interface ISmartgloveDevice : IDevice, ISmartgloveInputDevice
    {
        Task EMFReset();
    }
}
