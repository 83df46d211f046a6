/*
 * Two firmware update sub-views; InfoView (0) is the default value.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public enum FirmwareUpdatePanelView
    {
        InfoView,
        UpdatingFirmware,
    }
}
