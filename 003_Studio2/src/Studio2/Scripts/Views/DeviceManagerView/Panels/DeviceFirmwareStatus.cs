/*
 * Firmware status shown for a device; values are implicit, with None first at 0.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public enum DeviceFirmwareStatus
    {
        None,
        InstallFirmware,
        UpdateCompleted,
        UpdateFailed,
        ConnectViaUSB
    }
}
