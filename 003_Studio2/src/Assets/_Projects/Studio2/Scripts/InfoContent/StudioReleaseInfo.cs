/*
 * Serializable data for one release-notes entry: version, title, link, image, description and a
 * visibility flag.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Studio2.Scripts.InfoContent
{
    [System.Serializable]
    public class StudioReleaseInfo
    {
        public string Version;
        public string Title;
        public string LinkURL;
        
        public Sprite Image;

        /// <summary>
        /// Unity shows this field as a text area at least 5 and at most 10 lines tall in the
        /// inspector.
        /// </summary>
        [TextArea(5, 10)]
        public string Description;

        public bool Visible = true;

        public StudioReleaseInfo(string version, string title, string description, Sprite image, string link, bool visible = true)
        {
            this.Version = version;
            this.Title = title;
            this.Description = description;
            this.Image = image;
            this.LinkURL = link;
            this.Visible = visible;
        }

        /// <summary>
        /// Joins the fields with a dash. For example, Version "v" and Title "t" give "v - t".
        /// </summary>
        public string GetEntryTitle()
        {
            return Version + " - " + Title;
        }
    }
}
