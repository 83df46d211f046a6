/*
 * One answer button: a click raises onOptionSelected with the option's text, and SetText changes
 * that text and notifies bound views.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingQuestionOption : SerializedPropertyBase
    {
        public string OptionText;
        public Button button;

        public event EventHandler<string> onOptionSelected;

        protected override void Awake()
        {
            base.Awake();
            button.onClick.AddListener(SelectOption);
        }

        private void OnDestroy()
        {
            // Removes only the listener added in Awake; other listeners on the button stay.
            button.onClick.RemoveListener(SelectOption);
        }

        public void SelectOption()
        {
            onOptionSelected?.Invoke(this, OptionText);
        }

        public void SetText(string text)
        {
            OptionText = text;
            RaiseOnValueChanged();
        }
    }
}
