using Entities.JalvorixCaptureTools.SensorHub.Smartglove;

namespace DeviceLibrary.Enums
{
    /// <summary>
    /// Sensor type bytes with a meaning of their own across devices.
    /// </summary>
    public enum SensorType : byte
    {
        /// <summary>The Smartglove's hand master sensor, which carries the glove's Coil Pro data.</summary>
        HandMasterData = SmartgloveMCUSensorName.HandMaster,
    }
}
