/*
 * Selects whether a firmware update targets the hub image or the sensor image.
 */
namespace DeviceLibrary.Helpers
{
    public enum FirmwareKind
    {
        Hub = 0,
        Sensor = 1,
    }
}
