using System.IO;
using Jalvorix.Configuration;
using Studio2.Scripts.Models;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class FeatureVisibilityTests
    {
        // A3: a UI element carrying a FeatureFlagBehaviour shows only when its named UI feature flag is on
        // (reversed when inverted); the flag is read from the settings when the element wakes.
        [Fact]
        public void ElementFollowsItsUiFeatureFlagFromTheSettings()
        {
            var settingsFile = Path.Combine(Path.GetTempPath(), "ui-feature-flags-" + Path.GetRandomFileName() + ".json");
            File.WriteAllText(settingsFile, "{ \"FeatureFlags\": { \"HierarchyVisualizer\": true } }");
            SettingsManager.AddFile(settingsFile, false);

            var enabledFlagElement = NewFlaggedElement("HierarchyButton", "HierarchyVisualizer", false);
            var disabledFlagElement = NewFlaggedElement("GenericEntitiesList", "ShowGenericEntities", false);
            var invertedElement = NewFlaggedElement("LegacyEntitiesNote", "ShowGenericEntities", true);

            Assert.True(enabledFlagElement.activeSelf);
            Assert.False(disabledFlagElement.activeSelf);
            Assert.True(invertedElement.activeSelf);

            Object.DestroyImmediate(enabledFlagElement);
            Object.DestroyImmediate(disabledFlagElement);
            Object.DestroyImmediate(invertedElement);
            File.Delete(settingsFile);
        }

        private static GameObject NewFlaggedElement(string name, string flag, bool inverted)
        {
            var element = UnityHost.NewInactive(name);
            var behaviour = element.AddComponent<FeatureFlagBehaviour>();
            behaviour.selectedFlag = flag;
            behaviour.inverted = inverted;
            element.SetActive(true);
            return element;
        }
    }
}
