/*
 * An exception that carries a result code for a failed backend call; the Result property keeps the
 * code so callers can branch on it.
 */
using System;

namespace GarmeDor
{
    /// <summary>
    /// A backend call that failed, with the result code read from the backend's error.
    /// </summary>
    public class ApiException : Exception
    {
        public enum ApiResult
        {
            UNKNOWN_ERROR,
            RESPONSE_PARSING_ERROR,
            NOT_AUTHORIZED,
            INTERNAL_SERVER_ERROR,
            TEAM_NOT_FOUND,
            USER_NOT_FOUND,
            PROJECT_NOT_FOUND,
            SCENE_NOT_FOUND,
            ASSET_NOT_FOUND,
            COLLECTION_NOT_FOUND,
            INVOKE_DEVICE_FAILED_CONDITION,
            DEVICE_ACCESS_NOT_FOUND,
            DEVICE_NOT_FOUND_FOR_TEAM
        }

        public ApiResult Result { get; }

        /// <summary>
        /// With no message, the code's name is used: new ApiException(ApiResult.TEAM_NOT_FOUND) has
        /// the message "TEAM_NOT_FOUND".
        /// </summary>
        public ApiException(ApiResult result, string message = null, Exception innerException = null)
            : base(message ?? result.ToString(), innerException)
        {
            Result = result;
        }
    }
}
