// Stand-in for the computer's USB bus: the Jalvorix devices plugged in, which the device library enumerates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSimulators
{
    public static class UsbBus
    {
        private static readonly object s_lock = new object();
        private static readonly List<UsbPort> s_ports = new List<UsbPort>();
        private static int s_nextPort;

        public static event EventHandler onChanged;

        public static IReadOnlyList<UsbPort> Enumerate()
        {
            lock (s_lock)
            {
                return s_ports.ToList();
            }
        }

        public static UsbPort Plug(SimulatedDevice device)
        {
            UsbPort port;
            lock (s_lock)
            {
                device.OnUsb = true;
                port = new UsbPort($"usb-{++s_nextPort}", device);
                s_ports.Add(port);
            }

            onChanged?.Invoke(null, EventArgs.Empty);
            return port;
        }

        public static void Unplug(SimulatedDevice device)
        {
            lock (s_lock)
            {
                device.OnUsb = false;
                s_ports.RemoveAll(x => x.Device == device);
            }

            onChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
