using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI
{
    /// <summary>
    /// Opens web pages in the user's browser.
    /// </summary>
    public static class UrlHyperlink
    {
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            Application.OpenURL(url);
        }

        /// <summary>Opens the settings page of the selected team on the web.</summary>
        public static void OpenSelectedTeamSettings()
        {
            OpenUrl(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
        }
    }
}
