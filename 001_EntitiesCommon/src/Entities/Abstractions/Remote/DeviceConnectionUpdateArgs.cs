/*
 * Carries the data of a device connecting or disconnecting: the device, whether it was paired, and
 * its name read once at construction, so later renames of the device do not show here.
 */
using System;

namespace Entities.Abstractions.Remote
{
    public class DeviceConnectionUpdateArgs : EventArgs
    {
        public IJalvorixGenericDevice Device { get; }
        public bool WasPaired { get; }
        public string DeviceName { get; }

        public DeviceConnectionUpdateArgs(IJalvorixGenericDevice device, bool wasPaired)
        {
            Device = device;
            WasPaired = wasPaired;
            DeviceName = device.deviceName;
        }
    }
}
