/*
 * Turns a device's numeric USB result code, together with the kind of command that failed, into a
 * title, a description and a help link for the user.
 */
namespace DeviceLibrary.Exceptions
{
    /// <summary>
    /// The result codes devices answer USB commands with, and what they mean to the user.
    /// </summary>
    public static class USBErrorCodes
    {
        public const int FAILED = 1;
        public const int UNKNOWN_COMMAND = 2;
        public const int NOT_ALLOWED = 3;
        public const int INVALID_ARGUMENT = 4;

        /// <summary>
        /// Every error info carries this same help link, whatever the code.
        /// </summary>
        private const string HELP_URL = "https://support.jalvorix.com/hc/en-us";

        /// <summary>
        /// The title depends only on the code, while the description also depends on the command
        /// kind, with the more specific pairs matched first. Any code not listed, including FAILED,
        /// falls back to "Command failed" and the unplug-and-retry advice. For example, code 4 from
        /// a Network command gives "Invalid value" with the network-settings message.
        /// </summary>
        public static USBCommandErrorInfo GetErrorInfo(int resultCode, USBErrorCodeType errorCodeType)
        {
            string title = resultCode switch
            {
                UNKNOWN_COMMAND => "Command not supported",
                NOT_ALLOWED => "Command not allowed",
                INVALID_ARGUMENT => "Invalid value",
                _ => "Command failed"
            };
            string description = (resultCode, errorCodeType) switch
            {
                (UNKNOWN_COMMAND, _) => "The device firmware does not support this command. Update the firmware and try again.",
                (NOT_ALLOWED, USBErrorCodeType.Firmware) => "The device cannot be updated in its current state. Reconnect it via USB and try again.",
                (NOT_ALLOWED, _) => "The device cannot do this in its current state.",
                (INVALID_ARGUMENT, USBErrorCodeType.Network) => "The device rejected the network settings. Check them and try again.",
                (INVALID_ARGUMENT, USBErrorCodeType.Firmware) => "The device rejected the firmware file.",
                (INVALID_ARGUMENT, _) => "The device rejected the value sent.",
                _ => "Unplug the device, wait 10 seconds and try again."
            };

            return new USBCommandErrorInfo { errorCode = resultCode, title = title, description = description, url = HELP_URL };
        }
    }
}
