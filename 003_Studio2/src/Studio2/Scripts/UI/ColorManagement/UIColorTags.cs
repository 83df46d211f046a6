/*
 * The UI colour roles serve as keys of a ColorTheme's uiColors map and as the state tags of a
 * StudioColorBlock. A tag that a theme leaves out resolves to its ColorNotFound studio colour, or
 * to magenta.
 */
namespace Studio2.Scripts.UI.ColorManagement
{
    /// <summary>
    /// Colour roles of the UI widgets; a theme gives each its colour.
    /// </summary>
    public enum UIColorTags
    {
        /// <summary>
        /// The members have no explicit values, so each member's number is its position. Inserting
        /// or reordering members changes the numbers of every member after it.
        /// </summary>
        ICON_Active,
        ICON_Disabled,
        InputDeviceConnectionUSB,
        InputDeviceConnectionWifi,
        InputDeviceStatusConnected,
        InputDeviceStatusConnectedBg,
        InputDeviceStatusDisconnected,
        InputDeviceStatusDisconnectedBg,
        InputDeviceStatusError,
        InputDeviceStatusErrorBg,
        InputDeviceStatusInitializing,
        InputDeviceStatusInitializingBg,
        InputDeviceStatusUpdateAvailable,
        InputDeviceStatusUpdateAvailableBg,
        MEDIUM_CO_AXON_GREEN,
        MEDIUM_IRON_RED,
        PrimaryIconNormal,
        PrimaryTextNormal,
        RecordButtonNormal,
        SignalErrorPrimary,
        SignalErrorSecondary,
        SignalInfoPrimary,
        SignalNeutralPrimary,
        SignalNone,
        SignalSuccessPrimary,
        SignalWarningPrimary,
        TEXT_FIELD_SAVE_SETTING,
        TEXT_FIELD_SAVING_SETTING,
    }
}
