using System;
using System.Collections.Generic;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.Exceptions
{
    /// <summary>
    /// An exception that carries the error-popup code it is shown under, plus tracking metadata.
    /// </summary>
    public class ErrorCodeException : Exception
    {
        public readonly ErrorCode errorCode;
        public readonly Dictionary<string, object> metadata;

        public ErrorCodeException(ErrorCode errorCode, Exception innerException = null, Dictionary<string, object> metadata = null)
            : base(innerException?.Message ?? errorCode.ToString(), innerException)
        {
            this.errorCode = errorCode;
            this.metadata = metadata;
        }
    }
}
