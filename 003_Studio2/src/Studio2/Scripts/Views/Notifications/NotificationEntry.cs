/*
 * Shows a single INotification with its message, its type as an int and an optional action button.
 * The entry removes itself by marking itself hidden and raising onRequestRemoved. This happens
 * when a fade started by the panel finishes, or after the action button runs on a non-persistent
 * notification.
 */
using System;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Studio2.Scripts.Views.Notifications
{
    // TYPE: View
    // PARENT VIEW: NotificationPanelManager
    [RequireComponent(typeof(CanvasGroup))]
    public class NotificationEntry : DataViewEntryWithProperty<INotification>
    {
        private CanvasGroup _canvasGroup;
        public event EventHandler<INotification> onRequestRemoved;
        
        protected override string ViewName => value.Message;

        private void Awake()
        {
            // The RequireComponent attribute places a CanvasGroup on this object, and this lookup
            // reads it.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            // Stops a running fade, so its RemoveNotification callback cannot fire after the entry
            // is gone.
            StopAllCoroutines();
        }

        public void FadeOutNotification(float fadeOutDuration)
        {
            // RemoveNotification is passed as the fade's completion callback.
            StartCoroutine(_canvasGroup.FadeOut(fadeOutDuration, RemoveNotification));
        }

        public int NotificationTypeInt => (int)value.Type;
        public string Message => value.Message;
        #region Button

        public string ButtonText => value.ActionText;

        /// <summary>
        /// The button shows only when the action text is non-blank and an action is set.
        /// </summary>
        public bool IsActionableButtonVisible => !string.IsNullOrWhiteSpace(ButtonText) && value.Action != null;

        public void FireNotificationAction()
        {
            value.Action?.Invoke();
            // Persistent notifications stay visible after their action runs.
            if (!value.IsPesistent)
            {
                RemoveNotification();
            }
        }

        #endregion
        public bool IsHidden { get; private set; }
        
        /// <summary>
        /// Sets IsHidden first, then notifies listeners, then refreshes the bound view.
        /// </summary>
        public void RemoveNotification()
        {
            IsHidden = true;
            onRequestRemoved?.Invoke(this, value);
            RaiseOnValueChanged();
        }
    }
}
