using System;
using Jalvorix;
using JalvorixSession.models;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
    /// <summary>The Motion Library and Team Library screens: which view each shows, and the folder downloads go to.</summary>
    public class LibraryUiManager : MonoBehaviour
    {
        public enum LibraryViews
        {
            MotionLibraryDashboard,
            SearchResults,
            FullScreenPreview
        }

        private const string DOWNLOAD_FOLDER_NAME = "Motion Library";

        public static string DownloadFolderPath => CrossPlatform.PathPersistentData(DOWNLOAD_FOLDER_NAME);

        public static void OpenDownloadFolderPath()
        {
            CrossPlatform.CreateFolderIfNotExist(DownloadFolderPath);
            CrossPlatform.OpenFolder(DownloadFolderPath);
        }

        public static DashboardPanelsEnum LibraryTypeToDashboardPanel(LibraryType libraryType)
        {
            return libraryType switch
            {
                LibraryType.MotionLibrary => DashboardPanelsEnum.MotionLibrary,
                LibraryType.TeamLibrary => DashboardPanelsEnum.TeamLibrary,
                _ => throw new ArgumentOutOfRangeException(nameof(libraryType), libraryType, null)
            };
        }
    }
}
