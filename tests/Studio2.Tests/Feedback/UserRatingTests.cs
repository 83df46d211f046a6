/*
 * Tests when the user-rating panel opens and what it tracks. NewRatingPanel builds the panel from
 * inactive objects, giving each question a child object and filling the panel's fields before
 * activating it. The first test counts core actions until the panel opens, answers both questions,
 * and reads the survey and score events from a TelemetryBackend. It also checks that the panel
 * stays closed in its cool-down. The second test switches user feedback off and checks that the
 * panel never opens.
 */
using System.Linq;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Jalvorix.Smartsuit.Studio;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Tests.Telemetry;
using Studio2.Tests.UI;
using Xunit;

namespace Studio2.Tests.Feedback
{
    [Collection(TelemetryCollection.NAME)]
    public class UserRatingTests
    {
        private static UserRatingPanel NewRatingPanel(params string[] questionNames)
        {
            // The root stays inactive while its components are added and their fields set, so the
            // panel is first activated at the end with all of its fields in place.
            var root = UnityHost.NewInactive("UserRatingPanel");
            var questions = questionNames.Select(name =>
            {
                var question = UnityHost.NewInactive(name, root.transform).AddComponent<UserRatingQuestion>();
                // Each question's tracking name is the name passed in, which is the key its answer
                // is read back under in the survey event.
                UnityHost.SetField(question, "mixpanelName", name);
                return question;
            }).ToArray();
            var panel = root.AddComponent<UserRatingPanel>();
            UnityHost.SetField(panel, "questions", questions);
            UnityHost.SetField(panel, "confirmationContainer", UnityHost.NewInactive("Confirmation", root.transform));
            // A zero delay lets the panel close as soon as the last question is answered.
            UnityHost.SetField(panel, "confirmationDelayBeforeClosingMs", 0);
            root.SetActive(true);
            return panel;
        }

        // B8: ten core actions open the rating panel; its answers are tracked when it closes; it does not open again
        // inside its cool-down however many actions follow.
        [Fact]
        public void AfterTenCoreActionsTheRatingPanelOpensItsAnswersAreTrackedAndItStaysClosedInItsCoolDown()
        {
            using var backend = new TelemetryBackend();
            // Fresh prefs start the rating counters and cool-down from zero, whatever an earlier
            // test did.
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            var tracking = new StudioMixPanelTrackingManager("test-client");
            tracking.Initialize(new Studio2.Scripts.Managers.SystemInfo { OperatingSystem = "Linux 6.8" });
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, tracking);
            var panel = NewRatingPanel("nps_score", "comment");

            // Eighteen calls leave the panel closed and the export below opens it. The test
            // expects only the nine recordings to count, making the export the tenth core action.
            for (var i = 0; i < 9; i++)
            {
                panel.TryShowUserRatingPanel(UserRatingActions.RECORDING_FINISHED_SUCCESS);
                panel.TryShowUserRatingPanel(UserRatingActions.OPEN_SCENE);
            }
            Assert.False(panel.IsVisible);
            panel.TryShowUserRatingPanel(UserRatingActions.EXPORT_CLIPS_SUCCESS);
            Assert.True(panel.IsVisible);
            // The progress text counts the current question against the two questions the panel
            // was built with.
            Assert.Equal("1/2", panel.QuestionsProgressText);

            var questions = panel.GetComponentsInChildren<UserRatingQuestion>(true);
            questions[0].OnQuestionAnswered("9");
            Assert.Equal("2/2", panel.QuestionsProgressText);
            questions[1].OnQuestionAnswered("Great");
            // Closing may not happen on the answering call, so the test polls until the panel is
            // hidden.
            TelemetryBackend.WaitUntil(() => !panel.IsVisible);

            TelemetryBackend.WaitUntil(() => backend.Events.Any(e => (string)e["event_name"] == "user_rating_survey"));
            var survey = (JObject)backend.Single("user_rating_survey")["event_properties"];
            Assert.Equal("Great", (string)survey["comment"]);
            Assert.Equal("9", (string)survey["nps_score"]);
            // The NPS answer is tracked twice: as the string "9" in the survey and as the number 9
            // in its own user_nps event.
            Assert.Equal(9, (int)backend.Single("user_nps")["event_properties"]["score"]);

            // Sixty further core actions right after the panel was shown must not reopen it inside
            // the cool-down.
            for (var i = 0; i < 60; i++)
            {
                panel.TryShowUserRatingPanel(UserRatingActions.EXPORT_CLIPS_SUCCESS);
            }
            Assert.False(panel.IsVisible);
        }

        [Fact]
        public void WithUserFeedbackSwitchedOffTheRatingPanelNeverOpens()
        {
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            // This is set after the fresh prefs are created, so only the feedback switch differs
            // from the defaults.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled.Value = false;
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            var panel = NewRatingPanel("nps_score");

            // Twenty actions is twice the ten that would otherwise open the panel.
            for (var i = 0; i < 20; i++)
            {
                panel.TryShowUserRatingPanel(UserRatingActions.RECORDING_FINISHED_SUCCESS);
            }

            Assert.False(panel.IsVisible);
        }
    }
}
