/*
 * Data for showing a failed USB command to the user, built by USBErrorCodes.GetErrorInfo.
 */
namespace DeviceLibrary.Exceptions
{
    public class USBCommandErrorInfo
    {
        public int errorCode;
        public string title;
        public string description;
        public string url;

        public override string ToString() => $"USB error {errorCode}: {title} - {description}";
    }
}
