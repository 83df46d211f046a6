namespace DeviceLibrary.Interfaces
{
    /// <summary>
    /// Anything that stands for an input device: a connected device, a live action fed by it, or its scene component.
    /// </summary>
    public interface IInputDevice
    {
        string DeviceID { get; }

        /// <summary>
        /// The product of the device: its family, or with <paramref name="detailed"/> its exact variant.
        /// </summary>
        InputDevices GetInputDevice(bool detailed = false);
    }
}
