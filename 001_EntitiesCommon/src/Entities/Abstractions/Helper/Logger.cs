using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Entities.Abstractions.Helper
{
    /// <summary>
    /// The program's Serilog loggers. They write to the console and to the log file in <see cref="LogFolder"/>,
    /// "Logs" under the persistent data path.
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

        /// <summary>Folder of the log file, fixed when the first event is written.</summary>
        public static string LogFolder => s_fileSink.Folder;

        public static ILogger GetLogger() => s_root;

        public static ILogger GetLogger<T>() => s_root.ForContext<T>();

        /// <summary>
        /// Writes to <see cref="LOG_FILE_NAME"/> in the log folder, opened on the first event.
        /// </summary>
        private class FolderFileSink : ILogEventSink
        {
            private readonly object _lock = new object();
            private string _folder;
            private Serilog.Core.Logger _file;

            public string Folder
            {
                get
                {
                    lock (_lock) return _folder ??= Path.Combine(UnityEngine.Application.persistentDataPath, "Logs");
                }
            }

            public void Emit(LogEvent logEvent)
            {
                lock (_lock)
                {
                    if (_file == null)
                    {
                        Directory.CreateDirectory(Folder);
                        _file = new LoggerConfiguration()
                            .MinimumLevel.Verbose()
                            .WriteTo.File(Path.Combine(Folder, LOG_FILE_NAME), shared: true)
                            .CreateLogger();
                    }
                    _file.Write(logEvent);
                }
            }
        }
    }
}
