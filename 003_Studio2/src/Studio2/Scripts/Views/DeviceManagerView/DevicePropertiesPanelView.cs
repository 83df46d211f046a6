/*
 * Device properties sub-views, implicitly numbered 0 to 4 in declaration order.
 */
#region

#endregion

namespace Assets.Studio2.Scripts.Views.DeviceManagerView
{
    public enum DevicePropertiesPanelView
    {
        Info,
        Wifi,
        Firmware,
        Diagnostics,
        RebootRequired
    }
}
