/*
 * Adds which hand a glove input is for to an input device.
 */
namespace DeviceLibrary.Interfaces
{
    public interface ISmartgloveInputDevice : IInputDevice
    {
        bool IsRight { get; }
    }
}
