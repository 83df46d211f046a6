using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class HideFeaturesTests
    {
        // A3: development features show by environment; typing IDDQD toggles the god mode, which shows them all,
        // and elements with a HideFeatureBehaviour follow.
        [Fact]
        public void GodModeTypedOnTheKeyboardShowsHiddenDevelopmentFeatures()
        {
            var previousPrefs = StudioRuntimeUnity.playerPrefs;
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            var managerObject = new GameObject("HideFeaturesManager");
            managerObject.AddComponent<HideFeaturesManager>();
            var element = UnityHost.NewInactive("CharacterizeButton");
            element.AddComponent<HideFeatureBehaviour>().developmentFeatureItemsEnum = DevelopmentFeatureItemsEnum.Characterize;
            element.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.False(element.activeSelf);

            TypeGodModeSequence();
            Assert.True(StudioRuntimeUnity.playerPrefs.isGodModeEnabled);
            Assert.True(element.activeSelf);

            TypeGodModeSequence();
            Assert.False(element.activeSelf);
            StudioRuntimeUnity.playerPrefs = previousPrefs;
            Object.DestroyImmediate(element);
            Object.DestroyImmediate(managerObject);
        }

        private static void TypeGodModeSequence()
        {
            foreach (var key in new[] { KeyCode.I, KeyCode.D, KeyCode.D, KeyCode.Q, KeyCode.D })
            {
                Input.PressKey(key);
                UnityPlayerLoop.RunFrame(0.02f);
                Input.ReleaseKey(key);
                UnityPlayerLoop.RunFrame(0.02f);
            }
        }
    }
}
