/*
 * The error kinds a device can be in, each with a description attribute that GetDescription turns
 * into the text of error status messages. NONE is zero and means no error. Each later member takes
 * the next integer, which matters because a device's reported "error" number is cast straight to
 * this enum.
 */
using System.ComponentModel;

namespace DeviceLibrary
{
    public enum DeviceError
    {
        [Description("No error")] NONE = 0,
        [Description("Device not recognized")] DEVICE_NOT_RECOGNIZED,
        [Description("Device not initialized")] DEVICE_NOT_INITIALIZED,
        [Description("Device started in bootloader")] DEVICE_STARTED_IN_BOOTLOADER,
        [Description("Sensors not initialized")] SENSORS_NOT_INITIALIZED,
        [Description("Sensors started in bootloader")] SENSORS_STARTED_IN_BOOTLOADER,
        [Description("Sensor in bootloader")] SENSOR_IN_BOOTLOADER,
        [Description("Sensor calibration data missing")] SENSOR_CALIBRATION_DATA_MISSING,
        [Description("Casing serial number missing")] CASING_SERIAL_NUMBER_MISSING,
        [Description("Device serial number missing")] DEVICE_SERIAL_NUMBER_MISSING,
        [Description("Firmware not compatible")] FIRMWARE_NOT_COMPATIBLE,
        [Description("Firmware update required")] OUTDATED_FIRMWARE,
    }
}
