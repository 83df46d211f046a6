/*
 * USB device class that AddDevice builds when the product reports IsSmartsuitPro.
 */
using DeviceLibrary.Interfaces;
using DeviceSimulators;

namespace DeviceLibrary
{
    public class USBSmartsuitProDevice : USBDevice, ISmartsuitProDevice
    {
        public USBSmartsuitProDevice(string deviceId, UsbPort port)
            : base(deviceId, port)
        {
        }
    }
}
