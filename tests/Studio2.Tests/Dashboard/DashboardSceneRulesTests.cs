/*
 * Checks the dashboard's project-scene rule on four scenes. Filtering drops deleted scenes, and it
 * also drops other users' scenes once the prefs' showOwnScenesOnly is set. Sorting by name ranks
 * the numbers inside names by their value.
 */
using System.Linq;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.DashboardView.UI;
using Xunit;

namespace Studio2.Tests.Dashboard
{
    // The preferences tests replace StudioRuntimeUnity.playerPrefs: this test runs in their collection.
    [Collection("UnityPlayerLoop")]
    public class DashboardSceneRulesTests
    {
        /// <summary>
        /// Sets only the name, creator and deleted flag, which are the fields this rule is checked
        /// on.
        /// </summary>
        private static RmpScene Scene(string name, string createdBy, bool isDeleted = false)
        {
            return new RmpScene { name = name, created_by = new UserId(createdBy), is_deleted = isDeleted };
        }

        [Fact]
        public void ProjectScenesHideDeletedOnes_OwnOnlyWhenAsked_AndSortByNameWithNumbersInOrder()
        {
            // The rule reads the global StudioRuntimeUnity.playerPrefs, so fresh prefs are swapped
            // in and the previous ones are put back before the asserts.
            var previousPrefs = StudioRuntimeUnity.playerPrefs;
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            var scenes = new[] { Scene("Take 10", "ada"), Scene("Take 2", "grace"), Scene("Take 1", "ada", true), Scene("Warmup", "ada") };
            var rule = new DashboardTeamProjectScenesRule();
            rule.UpdateUser(new StudioUser { userId = new UserId("ada") });
            rule.SetSortingOption(new SortingOption(SortingTypes.ByName, false));

            // Filtering runs before sorting, so the deleted Take 1 never reaches the sort.
            var byName = rule.SortList(rule.FilterList(scenes)).Select(s => s.name).ToList();
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value = true;
            var ownOnly = rule.FilterList(scenes).Select(s => s.name).ToList();
            StudioRuntimeUnity.playerPrefs = previousPrefs;

            // SortingOption(ByName, false) gives Warmup, Take 10, Take 2. Under plain text order
            // Take 2 would come before Take 10, so 10 is ranked above 2 as a number.
            Assert.Equal(new[] { "Warmup", "Take 10", "Take 2" }, byName);
            // FilterList alone keeps the input order: ada's two live scenes.
            Assert.Equal(new[] { "Take 10", "Warmup" }, ownOnly);
        }
    }
}
