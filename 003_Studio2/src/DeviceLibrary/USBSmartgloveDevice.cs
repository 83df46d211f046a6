/*
 * USB device class that AddDevice builds when the product reports IsSmartglove.
 */
using DeviceLibrary.Interfaces;
using DeviceSimulators;

namespace DeviceLibrary
{
    public class USBSmartgloveDevice : USBDevice, ISmartgloveDevice
    {
        public USBSmartgloveDevice(string deviceId, UsbPort port)
            : base(deviceId, port)
        {
        }
    }
}
