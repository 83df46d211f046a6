using System;

namespace DeviceLibrary.Exceptions
{
    /// <summary>
    /// A device refused or failed a command sent over USB; <see cref="resultCode"/> is the device's result code.
    /// </summary>
    public class USBCommandException : Exception
    {
        public readonly int resultCode;
        public readonly USBErrorCodeType errorCodeType;

        public USBCommandException(int resultCode, USBErrorCodeType errorCodeType, string message)
            : base(message)
        {
            this.resultCode = resultCode;
            this.errorCodeType = errorCodeType;
        }
    }
}
