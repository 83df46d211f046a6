using System;
using DeviceLibrary.Interfaces;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// One frame of live data a Wi-Fi device streamed: per sensor, its type and orientation (w, x, y, z).
    /// </summary>
    public class WiFiDeviceFrame : EventArgs
    {
        public IWiFiDevice Device { get; }
        public long FrameIndex { get; }
        public byte[] SensorTypes { get; }
        public float[][] Rotations { get; }

        public WiFiDeviceFrame(IWiFiDevice device, long frameIndex, byte[] sensorTypes, float[][] rotations)
        {
            Device = device;
            FrameIndex = frameIndex;
            SensorTypes = sensorTypes;
            Rotations = rotations;
        }
    }
}
