using System.Collections.Generic;
using System.IO;

/// <summary>The log files the error popup copies and opens.</summary>
public partial class StudioRuntimeUnity
{
    /// <summary>The log files the program writes in <see cref="LogFilePath"/>.</summary>
    public static IReadOnlyList<string> StudioLogFiles { get; } = new[] { Entities.Abstractions.Helper.Logger.LOG_FILE_NAME };

    /// <summary>The name, in the log folder, of a log file.</summary>
    public static string GetLogFileName(string studioLogFile) => Path.GetFileName(studioLogFile);

    /// <summary>Where the copy of a log file made for an error is kept: next to the logs.</summary>
    public static string GetErrorLogFullPath(string errorLogFileName) => Path.Combine(LogFilePath, errorLogFileName);

    public static void OpenErrorLogFile(string errorLogFileName) => Jalvorix.CrossPlatform.OpenFile(GetErrorLogFullPath(errorLogFileName));
}
