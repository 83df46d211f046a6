using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;

namespace Entities.Helper
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// True for the failures expected in normal use (connection lost, timed out, cancelled), which are logged quietly.
        /// </summary>
        public static bool IsKnownException(Exception exception)
        {
            if (exception is AggregateException aggregate)
                return aggregate.InnerExceptions.Count > 0 && aggregate.InnerExceptions.All(IsKnownException);

            return exception is OperationCanceledException
                || exception is TimeoutException
                || exception is HttpRequestException
                || exception is WebSocketException
                || exception is SocketException
                || exception is IOException;
        }
    }
}
