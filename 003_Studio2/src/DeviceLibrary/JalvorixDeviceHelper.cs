using System;
using DeviceLibrary.Interfaces;

namespace DeviceLibrary
{
    public static class JalvorixDeviceHelper
    {
        /// <summary>
        /// How the device is connected to this computer; a suit's integrated glove is connected the way its suit is.
        /// </summary>
        public static ConnectionType GetConnectionType(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            return device is IIntegratedSmartgloveDevice glove ? GetConnectionType(glove.ParentSmartsuitPro) : device.GetConnectionType();
        }
    }
}
