using System.IO;
using Serilog;

namespace Entities.Abstractions.Helper
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Adds the calling member, file and line to the events written through the returned logger.
        /// </summary>
        public static ILogger WithSourceInfo(this ILogger logger, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            return logger
                .ForContext("MemberName", memberName)
                .ForContext("FilePath", Path.GetFileName(sourceFilePath))
                .ForContext("LineNumber", sourceLineNumber);
        }
    }
}
