/*
 * Runs a short survey. Opening the panel shows the first question; each answer is stored under
 * that question's tracking name and advances to the next question. After the last answer, a
 * confirmation shows, and the panel closes itself after a delay. On close, any collected answers
 * are sent to tracking together with the action that triggered the panel. TryShowUserRatingPanel
 * records each user action and opens the panel only when feedback is enabled and the stored rating
 * options allow it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingPanel : FloatingPanelSerializedProperty
    {
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        IStudioMixPanelTrackingManager mixPanelTrackingManager;
        
        [SerializeField]
        private int confirmationDelayBeforeClosingMs = 2000;

        [SerializeField]
        private UserRatingQuestion[] questions;

        [SerializeField]
        private GameObject confirmationContainer;

        private UserRatingQuestion currentQuestion;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.USER_RATING_PANEL;
        
        private Dictionary<string, string> answers = new Dictionary<string, string>();

        private UserRatingActions trigger;

        /// <summary>
        /// Returns -1 while no question has been shown. After the last answer it still points at
        /// the final question, because currentQuestion is not cleared when the confirmation
        /// appears.
        /// </summary>
        private int currentQuestionIndex => Array.IndexOf(questions, currentQuestion);

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            StudioRuntimeUnity.playerPrefs.studioRatingOptions.RegisterShown();
            // Answers are cleared here rather than on close, so they remain available to the
            // tracking call in OnPanelClose.
            answers.Clear();
            for (int i = 0; i < questions.Length; i++)
            {
                questions[i].gameObject.SetActive(false);
            }
            confirmationContainer.SetActive(false);
            // currentQuestion may still hold the last question from a previous showing;
            // SetActiveQuestion hides it and drops its handler first.
            SetActiveQuestion(0);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            // Answers from a survey closed part way through are still tracked.
            if (answers.Count > 0)
            {
                mixPanelTrackingManager.TrackUserRatingSurvey(answers, trigger);
            }

        }

        private void UserRatingPanel_onQuestionAnswered(object sender, string answerText)
        {
            UserRatingQuestion question = (UserRatingQuestion)sender;
            int nextQuestionIndex = currentQuestionIndex + 1;
            // Dictionary.Add throws on a repeated key, so each question needs its own tracking
            // name.
            answers.Add(question.GetMixpanelInputName(), answerText);
            SetActiveQuestion(nextQuestionIndex);
        }

        private async void SetActiveQuestion(int index)
        {
            if (currentQuestion != null)
            {
                currentQuestion.gameObject.SetActive(false);
                currentQuestion.onQuestionAnswered -= UserRatingPanel_onQuestionAnswered;
            }

            // Example with three questions: answering index 2 requests index 3, which is out of
            // range, so the confirmation shows and the panel closes after
            // confirmationDelayBeforeClosingMs.
            if (index >= 0 && index < questions.Length)
            {
                currentQuestion = questions[index];
                currentQuestion.gameObject.SetActive(true);
                currentQuestion.onQuestionAnswered += UserRatingPanel_onQuestionAnswered;
            }
            else
            {
                confirmationContainer.SetActive(true);
            }

            RaiseOnValueChanged();
            if (confirmationContainer.activeSelf)
            {
                await Task.Delay(confirmationDelayBeforeClosingMs);
                CloseFloatingPanel();
            }
        }

        public void TryShowUserRatingPanel(UserRatingActions trigger)
        {
            if (!StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled)
            {
                return;
            }
            StudioRuntimeUnity.playerPrefs.studioRatingOptions.RegisterAction(trigger.IsCoreUserAction());
            if (StudioRuntimeUnity.playerPrefs.studioRatingOptions.ShouldShowRatingPanel())
            {
                this.trigger = trigger;
                OpenFloatingPanel();
            }
        }

        public bool ShowCloseButton => !confirmationContainer.activeSelf;

        public string QuestionsProgressText => $"{currentQuestionIndex + 1}/{questions.Length}";
    }
}
