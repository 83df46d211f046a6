using System.Linq;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Views.Notifications;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class NotificationTests
    {
        // C2: each notification logged shows as a toast; a toast fades out after 5 s (1 s fade) unless persistent,
        // its button runs the notification's action, and at most 10 notifications are kept.
        [Fact]
        public void ToastsShowFadeOutAndAreCapped()
        {
            NotificationSystem.notifier.Notifications.Clear();
            var prefab = new GameObject("NotificationEntry");
            prefab.AddComponent<NotificationEntry>();
            var panel = UnityHost.NewInactive("Notifications");
            var manager = panel.AddComponent<NotificationPanelManager>();
            UnityHost.SetField(manager, "prefabSource", prefab);
            panel.SetActive(true);

            var actionRuns = 0;
            NotificationSystem.Log("Scene saved", NotificationType.Success);
            NotificationSystem.Log(new BaseNotification("Suit disconnected", NotificationType.Warning, "View", () => actionRuns++, true));
            UnityPlayerLoop.RunFrame(0.02f);

            var entries = panel.GetComponentsInChildren<NotificationEntry>();
            Assert.Equal(new[] { "Scene saved", "Suit disconnected" }, entries.Select(x => x.Message));
            Assert.False(entries[0].IsActionableButtonVisible);
            Assert.True(entries[1].IsActionableButtonVisible);

            entries[1].FireNotificationAction();
            Assert.Equal(1, actionRuns);

            for (var i = 0; i < 8; i++)
            {
                UnityPlayerLoop.RunFrame(1f);
            }
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "Suit disconnected" }, NotificationSystem.notifier.Notifications.Select(x => x.Message));
            Assert.Equal(new[] { "Suit disconnected" }, panel.GetComponentsInChildren<NotificationEntry>().Select(x => x.Message));

            for (var i = 0; i < 12; i++)
            {
                NotificationSystem.Log("Clip exported " + i);
                UnityPlayerLoop.RunFrame(0.02f);
            }
            Assert.Equal(10, NotificationSystem.notifier.Notifications.Count);
            Assert.Contains(NotificationSystem.notifier.Notifications, x => x.IsPesistent);

            Object.DestroyImmediate(panel);
            Object.DestroyImmediate(prefab);
            NotificationSystem.notifier.Notifications.Clear();
        }
    }
}
