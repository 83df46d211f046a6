/*
 * Mirrors the shared notifier's list into view entries through a linked list. It also starts a
 * timed fade for non-persistent notifications and trims the shared list to a cap. A static
 * dictionary tracks persistent notifications by type, so each type is logged at most once until it
 * is removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Models;
using UnityEngine;
namespace Studio2.Scripts.Views.Notifications
{
    public class NotificationPanelManager : EntryGenericInstancer<NotificationEntry>
    {
        /// <summary>
        /// Non-persistent notifications stay fully visible for 5 seconds, then fade over 1 second.
        /// </summary>
        private const float NOTIFICATION_DURATION = 5f;
        private const float FADE_OUT_DURATION = 1f;
        private const int MAX_NOTIFICATIONS_SHOWN = 10;

        private readonly LinkedEventList<INotification> _notifications = new LinkedEventList<INotification>();
        private INotificationSystem _localNotificationManager;

        /// <summary>
        /// Static, so it is shared by every manager instance.
        /// </summary>
        private static readonly Dictionary<PersistentNotifications, INotification> s_persistentNotifications = new Dictionary<PersistentNotifications, INotification>();
        
        protected override void Awake()
        {
            base.Awake();

            // The list is set as the data source first and then linked to the notifier's list.
            SetDataSource(_notifications);
            _localNotificationManager = NotificationSystem.notifier;
            _notifications.LinkTo(_localNotificationManager.Notifications);
        }

        protected override void OnEntryToBeCreated(NotificationEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onRequestRemoved += Entry_onRequestRemoved;
            
            // Persistent notifications get no timeout and stay until removed by type.
            if (!entry.value.IsPesistent)
            {
                StartCoroutine(CloseNotificationOnTimeout(entry));
            }

            // When an 11th notification arrives, the earliest non-persistent one in the shared
            // list is removed. If all are persistent, nothing is removed and the list can grow
            // past 10.
            if (_localNotificationManager.Notifications.Count > MAX_NOTIFICATIONS_SHOWN)
            {
                var firstNotification = _localNotificationManager.Notifications.FirstOrDefault(x => !x.IsPesistent);
                if (firstNotification != null)
                {
                    _localNotificationManager.Notifications.Remove(firstNotification);
                }
            }
        }

        protected override void OnEntryToBeDestroyed(NotificationEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onRequestRemoved -= Entry_onRequestRemoved;
        }

        private void Entry_onRequestRemoved(object sender, INotification notification)
        {
            // Removal requests for persistent notifications are ignored here;
            // TryRemovePersistentNotification is their only way out.
            if (notification.IsPesistent)
            {
                return;
            }
            
            RemoveNotification(notification);
        }

        private IEnumerator CloseNotificationOnTimeout(NotificationEntry notification)
        {
            yield return new WaitForSeconds(NOTIFICATION_DURATION);
            // Unity's null check also catches an entry destroyed during the 5-second wait.
            if (notification != null)
            {
                notification.FadeOutNotification(FADE_OUT_DURATION);
            }
        }

        private void RemoveNotification(INotification notification)
        {
            _localNotificationManager.Notifications.Remove(notification);
        }

        public static void TryShowPersistentNotification(PersistentNotifications type, INotification notification)
        {
            // A repeated type is ignored, so the first notification registered for that type
            // stays.
            if (s_persistentNotifications.ContainsKey(type))
            {
                return;
            }
            
            NotificationSystem.Log(notification);
            s_persistentNotifications.Add(type, notification);
        }

        public static void TryRemovePersistentNotification(PersistentNotifications type)
        {
            if (!s_persistentNotifications.ContainsKey(type))
            {
                return;
            }
            
            NotificationSystem.RemoveNotification(s_persistentNotifications[type]);
            s_persistentNotifications.Remove(type);
        }
    }
}
