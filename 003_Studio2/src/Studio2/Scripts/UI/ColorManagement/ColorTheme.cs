using System;
using UnityEngine;

namespace Studio2.Scripts.UI.ColorManagement
{
    /// <summary>
    /// A colour theme: the colour of each UI and studio colour tag. A tag the theme lacks gets the theme's
    /// <see cref="StudioColorTags.ColorNotFound"/> colour (magenta when that is missing too), so a gap shows at once.
    /// </summary>
    [Serializable]
    public class ColorTheme
    {
        public string themeName;
        public SerializedDictionary<UIColorTags, Color> uiColors = new SerializedDictionary<UIColorTags, Color>();
        public SerializedDictionary<StudioColorTags, Color> studioColors = new SerializedDictionary<StudioColorTags, Color>();

        public Color GetUIColor(UIColorTags tag)
        {
            return uiColors.TryGetValue(tag, out var color) ? color : GetStudioColor(StudioColorTags.ColorNotFound);
        }

        public Color GetStudioColor(StudioColorTags tag)
        {
            if (studioColors.TryGetValue(tag, out var color))
            {
                return color;
            }
            return studioColors.TryGetValue(StudioColorTags.ColorNotFound, out var notFound) ? notFound : Color.magenta;
        }
    }
}
