/*
 * Tests how StudioPlayerPrefs persist through the shared StudioRuntimeUnity.playerPrefs. Each test
 * opens a PrefsFolder in a using block, loads the prefs, changes values and loads again. A reload
 * builds a new instance, so the assertions read what was written to the file. The tests cover a
 * save-and-reload round trip, resetting to defaults, the rating-panel counter and deleting the
 * prefs. The named collection keeps these tests from running in parallel with others in it, which
 * matters because they replace the same static prefs.
 */
using System;
using System.IO;
using System.Linq;
using DeviceLibrary.Models;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.DashboardView.UI;
using Xunit;

namespace Studio2.Tests.Preferences
{
    [Collection("UnityPlayerLoop")]
    public class PreferencesTests
    {
        [Fact]
        public void PreferencesAreWrittenToTheirFileAndReadBackAtTheNextStart()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            StudioPlayerPrefs prefs = StudioRuntimeUnity.playerPrefs;

            // The prefs file must lie inside the test's folder, so these writes stay out of real
            // user preferences.
            Assert.StartsWith(folder.Path, folder.PrefsFile);
            // Loading alone writes the file, before any value has been changed.
            Assert.True(File.Exists(folder.PrefsFile));
            Assert.True(prefs.studioSettingsOptions.AreDefaultSettings());
            // There is one live-forward item per LiveStreamingTarget value, and the same count
            // after reloading shows that loading neither drops nor duplicates entries.
            Assert.Equal(Enum.GetValues(typeof(LiveStreamingTarget)).Length, prefs.liveForwardItems.Count);
            Assert.False(prefs.CoilFirmwareCheck.HasNewFirmware(new FirmwareVersion(1, 1, 0)));
            // With default prefs, firmware 1.1.0 does not count as new and 1.2.0 does.
            Assert.True(prefs.CoilFirmwareCheck.HasNewFirmware(new FirmwareVersion(1, 2, 0)));

            prefs.studioSettingsOptions.userScale.Value = 1.5f;
            prefs.studioSettingsOptions.sonyGolemListenPorts.Add(12360);
            prefs.studioSettingsOptions.SaveStudioSettings();
            // These three changes come after the explicit save above, so they must persist through
            // their own calls.
            prefs.ToggleCollapsibleSection(CollapsibleSections.DEVICE_MANAGER_WIFI_ADVANCED_SETTINGS);
            prefs.StudioOnboarding.HideSection(OnboardingSection.DETAILS_TRANSFORM);
            prefs.dashboardSortingOptions.SaveSortingOption(DashboardPanelsEnum.Projects, new SortingOption(SortingTypes.ByCreatedDate, false));

            StudioRuntimeUnity.LoadPlayerPrefs();
            StudioPlayerPrefs reloaded = StudioRuntimeUnity.playerPrefs;

            // A different instance proves the values below came back from the file, not from the
            // object still in memory.
            Assert.NotSame(prefs, reloaded);
            Assert.Equal(1.5f, reloaded.studioSettingsOptions.userScale.Value);
            // The added port is kept after the default receiver port, in that order.
            Assert.Equal(new[] { StudioSettingsOptions.DEFAULT_GOLEM_RECEIVER_PORT, 12360 }, reloaded.studioSettingsOptions.sonyGolemListenPorts.ToArray());
            Assert.False(reloaded.GetCollapsibleSectionState(CollapsibleSections.DEVICE_MANAGER_WIFI_ADVANCED_SETTINGS));
            Assert.False(reloaded.StudioOnboarding.IsSectionVisible(OnboardingSection.DETAILS_TRANSFORM));
            // Hiding one onboarding section leaves the others visible.
            Assert.True(reloaded.StudioOnboarding.IsSectionVisible(OnboardingSection.DETAILS_ACTOR_FILTERS));
            Assert.True(reloaded.IsAnyOnboardingValueSet);
            SortingOption sorting = reloaded.dashboardSortingOptions.GetSortingOption(DashboardPanelsEnum.Projects);
            Assert.Equal(SortingTypes.ByCreatedDate, sorting.sortingType);
            Assert.False(sorting.isDescending);
            Assert.Equal(Enum.GetValues(typeof(LiveStreamingTarget)).Length, reloaded.liveForwardItems.Count);
        }

        [Fact]
        public void ResettingSettingsAndOnboardingReturnsToTheDefaultsAndIsSaved()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            StudioPlayerPrefs prefs = StudioRuntimeUnity.playerPrefs;
            prefs.studioSettingsOptions.commandApiPort.Value = 15000;
            prefs.studioSettingsOptions.sonyGolemListenPorts.Add(12360);
            prefs.golemFirstTimeConnectedShown = true;
            prefs.StudioOnboarding.HideSection(OnboardingSection.DETAILS_TRANSFORM);
            bool resetRaised = false;
            // Both event arguments are discarded; only the fact that the event was raised is
            // checked.
            prefs.StudioOnboarding.onOnboardingValuesReset += (_, _) => resetRaised = true;
            Assert.False(prefs.studioSettingsOptions.AreDefaultSettings());

            prefs.studioSettingsOptions.ResetAllSettingsToDefault();
            prefs.ResetOnboardingValues();

            Assert.True(resetRaised);
            Assert.False(prefs.IsAnyOnboardingValueSet);
            // Reloading shows that both resets were saved to the file, not only applied in memory.
            StudioRuntimeUnity.LoadPlayerPrefs();
            Assert.True(StudioRuntimeUnity.playerPrefs.studioSettingsOptions.AreDefaultSettings());
            Assert.False(StudioRuntimeUnity.playerPrefs.IsAnyOnboardingValueSet);
        }

        [Fact]
        public void RatingPanelIsOfferedAfterTenCoreActionsAndNotAgainWithinTheCooldown()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            StudioRatingOptions rating = StudioRuntimeUnity.playerPrefs.studioRatingOptions;

            for (int i = 0; i < 9; i++)
            {
                rating.RegisterAction(true);
            }
            // Nine actions are one short, and the tenth makes the panel due.
            Assert.False(rating.ShouldShowRatingPanel());
            rating.RegisterAction(true);
            Assert.True(rating.ShouldShowRatingPanel());

            // Recording that the panel was shown starts the cool-down, so sixty more actions are
            // not enough to offer it again.
            rating.RegisterShown();
            for (int i = 0; i < 60; i++)
            {
                rating.RegisterAction(true);
            }
            Assert.False(rating.ShouldShowRatingPanel());
        }

        [Fact]
        public void DeletingThePreferencesStartsTheNextLoadFromTheDefaults()
        {
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isSoundEnabled.Value = false;
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.SaveStudioSettings();

            // DeleteAll removes the prefs file, so the next load cannot read the saved sound
            // setting and returns to its default of true.
            StudioPlayerPrefs.DeleteAll();

            Assert.False(File.Exists(folder.PrefsFile));
            StudioRuntimeUnity.LoadPlayerPrefs();
            Assert.True(StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isSoundEnabled.Value);
        }
    }
}
