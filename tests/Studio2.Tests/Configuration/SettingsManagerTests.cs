/*
 * Layers two JSON settings files and checks four things: the later file wins, keys can be read
 * with colons or dots, a value that cannot convert falls back to the given default, and a missing
 * file is skipped when optional but throws FileNotFoundException when required.
 */
using System.IO;
using Jalvorix.Configuration;
using Xunit;

namespace Studio2.Tests.Configuration
{
    public class SettingsManagerTests
    {
        [Fact]
        public void Later_settings_files_override_earlier_ones_for_dotted_and_colon_keys()
        {
            var folder = Directory.CreateTempSubdirectory("studio2-settings").FullName;
            var shipped = Path.Combine(folder, "settings.json");
            var local = Path.Combine(folder, "settings.local.json");
            File.WriteAllText(shipped, "{ \"TestSettings\": { \"Updater\": { \"DisableVersionChecks\": false, \"Channel\": \"release\" }, \"RecordingWarningAfterSeconds\": 300 } }");
            // The local file overrides DisableVersionChecks through nesting and
            // RecordingWarningAfterSeconds through a dotted top-level key, giving it the
            // non-numeric value "soon".
            File.WriteAllText(local, "{ \"TestSettings\": { \"Updater\": { \"DisableVersionChecks\": true } }, \"TestSettings.RecordingWarningAfterSeconds\": \"soon\" }");

            SettingsManager.AddFile(shipped, false);
            SettingsManager.AddFile(local, true);
            // The second argument true marks the file as optional, so a missing file adds nothing.
            SettingsManager.AddFile(Path.Combine(folder, "missing.json"), true);

            var settings = SettingsManager.Current;
            Assert.True(settings.GetValue("TestSettings:Updater:DisableVersionChecks", false));
            Assert.Equal("release", settings.GetValue<string>("TestSettings.Updater.Channel"));
            // 300 is overridden by "soon", which cannot be read as an int, so the default 42 comes
            // back.
            Assert.Equal(42, settings.GetValue("TestSettings.RecordingWarningAfterSeconds", 42));
            Assert.Equal(7, settings.GetValue("TestSettings.Absent", 7));
            Assert.Throws<FileNotFoundException>(() => SettingsManager.AddFile(Path.Combine(folder, "missing.json"), false));
        }
    }
}
