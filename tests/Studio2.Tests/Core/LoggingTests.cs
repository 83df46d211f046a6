/*
 * Logs a line made unique with a GUID through this class's logger, then reads the log file back
 * and checks that the line is in it and that the log folder is named Logs.
 */
using System;
using System.IO;
using Entities.Abstractions.Helper;
using Xunit;

namespace Studio2.Tests.Core
{
    public class LoggingTests
    {
        [Fact]
        public void Loggers_WriteToTheLogFileInTheLogFolder()
        {
            var message = "log line " + Guid.NewGuid();

            Logger.GetLogger<LoggingTests>().Information(message);

            var path = Path.Combine(Logger.LogFolder, Logger.LOG_FILE_NAME);
            // FileShare.ReadWrite lets the file open even while the logger still has it open for
            // writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Assert.Contains(message, new StreamReader(stream).ReadToEnd());
            Assert.Equal("Logs", Path.GetFileName(Logger.LogFolder));
        }
    }
}
