/*
 * Free-text question whose input field submits on Enter or through SubmitAnswer; its button label
 * depends on whether any text has been typed.
 */
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingQuestionMultiLineText : UserRatingQuestion
    {
        [SerializeField]
        private TMP_InputField inputField;

        protected override void Awake()
        {
            base.Awake();
            inputField.onSubmit.AddListener(a => SubmitAnswer());
            inputField.onValueChanged.AddListener(a => RaiseOnValueChanged());
        }
        
        private void OnDestroy()
        {
            // Removes every listener on these two field events, including any added elsewhere.
            inputField.onSubmit.RemoveAllListeners();
            inputField.onValueChanged.RemoveAllListeners();
        }

        public void SubmitAnswer()
        {
            // An empty field still counts as an answer and is recorded as an empty string.
            OnQuestionAnswered(inputField.text);
        }

        public string SubmitButtonText => inputField.text.Length > 0 ? "Submit" : "Skip";
    }
}
