using System;
using System.Diagnostics;
using System.IO;
using Serilog;
using SFB;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Jalvorix
{
    /// <summary>
    /// File-system and desktop actions that differ between the systems the program runs on.
    /// </summary>
    public static class CrossPlatform
    {
        private static readonly ILogger s_logger = Logger.GetLogger().ForContext(typeof(CrossPlatform));

        /// <summary>Path of <paramref name="relativePath"/> inside the persistent data folder.</summary>
        public static string PathPersistentData(string relativePath) => Path.Combine(Application.persistentDataPath, relativePath);

        public static void CreateFolderIfNotExist(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>Opens the file with the program the system associates with it.</summary>
        public static void OpenFile(string path) => OpenWithHost(path);

        /// <summary>Shows the folder in the system's file browser.</summary>
        public static void OpenFolder(string path) => OpenWithHost(path);

        /// <summary>
        /// Asks the user for a folder, starting in <paramref name="initialDirectory"/>; null when the user cancels.
        /// </summary>
        public static string SelectDirectory(string initialDirectory)
        {
            var folders = StandaloneFileBrowser.OpenFolderPanel("Select folder", initialDirectory, false);
            return folders.Length > 0 && !string.IsNullOrEmpty(folders[0]) ? folders[0] : null;
        }

        private static void OpenWithHost(string path)
        {
            try
            {
                if (OperatingSystem.IsLinux())
                {
                    Process.Start(new ProcessStartInfo("xdg-open", new[] { path }) { UseShellExecute = false });
                }
                else
                {
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
            }
            catch (Exception e)
            {
                s_logger.Warning(e, "Could not open {Path}", path);
            }
        }
    }
}
