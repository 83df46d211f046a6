/*
 * One sensor's report: its type byte, id, firmware, and flags for bootloader mode, calibration
 * values, EMF and magnetometer.
 */
namespace DeviceLibrary.Models
{
    public class ComSensorInfo
    {
        public byte SensorType { get; set; }
        public string SensorId { get; set; }
        public FirmwareVersion Firmware { get; set; }
        public bool InBootloader { get; set; }
        public bool HasCalibrationValues { get; set; }
        public bool HasEMF { get; set; }
        public bool HasMagnetometer { get; set; }
    }
}
