using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class ThemeColoursTests
    {
        // A8: StudioColorManager gives the colour of a UI or studio tag from the scene's current theme.
        [Fact]
        public void ColourOfATagComesFromTheCurrentTheme()
        {
            var theme = new ColorTheme();
            theme.uiColors[UIColorTags.SignalErrorPrimary] = Color.red;
            theme.studioColors[StudioColorTags.Suit] = Color.green;
            theme.studioColors[StudioColorTags.ColorNotFound] = Color.magenta;

            var go = UnityHost.NewInactive("ColorManager");
            var manager = go.AddComponent<StudioColorManager>();
            UnityHost.SetField(manager, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme });
            go.SetActive(true);

            Assert.Equal(Color.red, StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary));
            Assert.Equal(Color.green, StudioColorManager.GetColor(StudioColorTags.Suit));
            // a tag the theme lacks shows the theme's "not found" colour
            Assert.Equal(Color.magenta, StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary));
        }
    }
}
