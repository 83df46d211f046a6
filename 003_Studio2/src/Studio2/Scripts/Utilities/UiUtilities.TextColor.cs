using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    public static partial class UiUtilities
    {
        private const float LIGHT_BACKGROUND_LUMINANCE = 0.5f;

        /// <summary>The colour a text needs to be readable on the given background: black on light colours, white on dark ones.</summary>
        public static Color GetPrimaryTextColorOnBgColor(this Color background)
        {
            var luminance = 0.2126f * background.r + 0.7152f * background.g + 0.0722f * background.b;
            return luminance > LIGHT_BACKGROUND_LUMINANCE ? new Color(0f, 0f, 0f, 1f) : Color.white;
        }
    }
}
