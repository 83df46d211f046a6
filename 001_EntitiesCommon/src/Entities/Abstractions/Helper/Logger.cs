using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Entities.Abstractions.Helper
{
    /// <summary>
    /// The program's Serilog loggers. They write to the console and to the log file in <see cref="LogFolder"/>;
    /// the program points that folder under its persistent data path at start, and loggers handed out before
    /// then follow the move.
    /// </summary>
    public static partial class Logger
    {
        public const string LOG_FILE_NAME = "Studio.log";

        private static readonly FolderFileSink s_fileSink = new FolderFileSink();
        private static readonly ILogger s_root = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console()
            .WriteTo.Sink(s_fileSink)
            .CreateLogger();

        public static string LogFolder
        {
            get => s_fileSink.Folder;
            set => s_fileSink.Folder = value;
        }

        public static string LogFilePath => Path.Combine(LogFolder, LOG_FILE_NAME);

        public static ILogger GetLogger() => s_root;

        public static ILogger GetLogger<T>() => s_root.ForContext<T>();

        /// <summary>
        /// Writes to <see cref="LOG_FILE_NAME"/> in the current folder, reopening the file when the folder changes.
        /// </summary>
        private class FolderFileSink : ILogEventSink
        {
            private readonly object _lock = new object();
            private string _folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalvorix", "Studio", "Logs");
            private Serilog.Core.Logger _file;

            public string Folder
            {
                get => _folder;
                set
                {
                    lock (_lock)
                    {
                        if (_folder == value) return;
                        _file?.Dispose();
                        _file = null;
                        _folder = value;
                    }
                }
            }

            public void Emit(LogEvent logEvent)
            {
                lock (_lock)
                {
                    if (_file == null)
                    {
                        Directory.CreateDirectory(_folder);
                        _file = new LoggerConfiguration()
                            .MinimumLevel.Verbose()
                            .WriteTo.File(Path.Combine(_folder, LOG_FILE_NAME), shared: true)
                            .CreateLogger();
                    }
                    _file.Write(logEvent);
                }
            }
        }
    }
}
