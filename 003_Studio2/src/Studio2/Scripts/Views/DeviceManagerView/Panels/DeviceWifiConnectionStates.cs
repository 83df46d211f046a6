/*
 * Wifi connection states, implicitly numbered from 0, so reordering the members changes their
 * values.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public enum DeviceWifiConnectionStates
    {
        NotConnected,
        Connected_NotShowingInStudio,
        Connected_ShowingInStudio,
        Smartgloves24ghzWarning,
    }
}
