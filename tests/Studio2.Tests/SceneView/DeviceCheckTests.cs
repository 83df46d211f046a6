/*
 * Checks how SceneDeviceChecker handles a Golem glove that connects twice and then disconnects,
 * against a fresh StudioPlayerPrefs and a live first-time onboarding panel. The icon manager's
 * entries for every scene element type, and for the glove's three device icon sizes, are set to
 * null beforehand. Every result is copied into a local, and the previous prefs are restored and
 * the GameObjects destroyed before any assertion, so a failing assertion still leaves the shared
 * state restored.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.OnboardingViews;
using Assets.Studio2.Scripts.Views.SceneView;
using DeviceLibrary;
using Entities.Persistence.Notifications;
using EntityTypes.Enums;
using Studio2.Scripts.Managers;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.SceneView
{
    // Replaces StudioRuntimeUnity.playerPrefs: runs in the preferences tests' collection.
    [Collection("UnityPlayerLoop")]
    public class DeviceCheckTests
    {
        // D4: a Golem glove connecting shows the first-time onboarding once and logs the connection; its loss logs an error.
        [Fact]
        public void D4_GolemGloveConnectingShowsOnboardingOnlyOnce_AndDisconnectLogsError()
        {
            var previousPrefs = StudioRuntimeUnity.playerPrefs;
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            GameObject root = UnityHost.NewInactive("GolemFirstTimeConnected");
            var panel = root.AddComponent<GolemFirstTimeConnectedFloatingPanel>();
            root.SetActive(true);
            // One frame lets the activated panel start. Notifications are cleared afterwards, so
            // the count below holds only what the checker logs.
            UnityPlayerLoop.RunFrame(0.02f);
            NotificationSystem.notifier.Notifications.Clear();
            var icons = new GameObject("StudioIconManager").AddComponent<StudioIconManager>();
            foreach (SceneElementType type in Enum.GetValues(typeof(SceneElementType)))
                StudioIconManager.Config.SceneEntryTypes[type] = null;
            foreach (var sized in new[] { StudioIconManager.Config.deviceIcons.inputDeviceIconsExtraSmall, StudioIconManager.Config.deviceIcons.inputDeviceIconsSmall, StudioIconManager.Config.deviceIcons.inputDeviceIconsLarge })
                sized[InputDevices.GLOVECAP_WIFI] = null;
            var glove = new UILiveInput("Golem", Guid.NewGuid(), InputDevices.GLOVECAP_WIFI,
                new DragAndDropSenderInitializationArgs(DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT));
            var checker = new SceneDeviceChecker(new StudioMixPanelTrackingManagerDummy());

            checker.OnLiveActionConnectionStateChanged(glove, true);
            var firstShown = panel.IsVisible;
            // The first connection must set the shown flag in the fresh prefs.
            var flagged = StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown;
            panel.CloseFloatingPanel();
            // The panel is closed and the glove connects again; with the flag already set, the
            // panel must stay hidden.
            checker.OnLiveActionConnectionStateChanged(glove, true);
            var shownAgain = panel.IsVisible;
            checker.OnLiveActionConnectionStateChanged(glove, false);
            var logged = NotificationSystem.notifier.Notifications.ToList();
            StudioRuntimeUnity.playerPrefs = previousPrefs;
            UnityEngine.Object.DestroyImmediate(root);
            UnityEngine.Object.DestroyImmediate(icons.gameObject);

            Assert.True(firstShown);
            Assert.True(flagged);
            Assert.False(shownAgain);
            // Three notifications: one for each of the two connections, then an error for the
            // loss, which comes last.
            Assert.Equal(3, logged.Count);
            Assert.Equal(NotificationType.Error, logged[2].Type);
        }
    }
}
