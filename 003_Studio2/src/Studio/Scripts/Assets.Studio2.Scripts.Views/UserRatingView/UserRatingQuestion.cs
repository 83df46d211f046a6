/*
 * Base for one survey question. Subclasses call OnQuestionAnswered with the answer text, which
 * raises onQuestionAnswered, and the panel stores that text under the serialized tracking name.
 */
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingQuestion : SerializedPropertyBase
    {
        public event EventHandler<string> onQuestionAnswered;

        [SerializeField]
        private string mixpanelName;

        
        public void OnQuestionAnswered(string answerText)
        {
            onQuestionAnswered?.Invoke(this, answerText);
        }

        public string GetMixpanelInputName()
        {
            return mixpanelName;
        }
    }
}
