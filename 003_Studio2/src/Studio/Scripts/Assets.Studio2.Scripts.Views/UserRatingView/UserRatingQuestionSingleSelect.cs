/*
 * Single-choice question that, on waking, builds one option button per serialized string under
 * answersContainer. It reports the text of whichever option is clicked as its answer. The min and
 * max label fields are exposed for bound views.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingQuestionSingleSelect : UserRatingQuestion
    {
        [SerializeField]
        private string[] options;
        [SerializeField]
        private UserRatingQuestionOption optionPrefab;
        [SerializeField]
        private GameObject answersContainer;

        public bool ShowMinMaxLabels;
        public string MinLabelText;
        public string MaxLabelText;

        private List<UserRatingQuestionOption> instantiatedQuestions = new List<UserRatingQuestionOption>();

        protected override void Awake()
        {
            base.Awake();
            foreach(string text in options)
            {
                // Options are created in the order of the options array, each from a copy of the
                // prefab. The created objects are kept so that OnDestroy can unsubscribe from
                // them.
                UserRatingQuestionOption instance = Instantiate(optionPrefab.gameObject, answersContainer.transform).GetComponent<UserRatingQuestionOption>();
                instance.SetText(text);
                instance.onOptionSelected += QuestionOption_onOptionSelected;
                instantiatedQuestions.Add(instance);
            }
        }

        private void OnDestroy()
        {
            foreach (UserRatingQuestionOption item in instantiatedQuestions)
            {
                item.onOptionSelected -= QuestionOption_onOptionSelected;
            }
        }

        private void QuestionOption_onOptionSelected(object sender, string answerText)
        {
            OnQuestionAnswered(answerText);
        }
    }
}
