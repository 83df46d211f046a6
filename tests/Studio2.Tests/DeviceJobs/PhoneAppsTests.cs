/*
 * Drives the devices panel's phone-apps list against simulated Face Capture apps on a running
 * device-services stack. It covers detection, pairing from the notification or the entry, refusal
 * in the app, unpairing, and an app going silent. A shared harness signs in, starts the services,
 * builds the list from a template entry and tears everything down. Each test then advances Unity
 * frames in a polling loop until the list, the entry or the notification log reaches the expected
 * state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using DeviceSimulators;
using Entities.Persistence.Notifications;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Tests.Devices;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("Devices")]
    public class PhoneAppsTests
    {
        /// <summary>
        /// Signs the local user in, starts the device services and hosts the phone-apps list of the devices panel; runs
        /// the test with the list, its entries' container and a rack to put phones on.
        /// </summary>
        private static async Task WithPhoneAppsList(Func<ConnectedPhoneAppsManager, Transform, SimulatedDeviceRack, Task> test)
        {
            // Both this and the rack are disposed when the method ends, after the finally block
            // has already stopped the device services.
            using var backend = new TeamBackendFixture();
            await backend.SignIn();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            // Creates player prefs only when the slot is still null, so a store set by an earlier
            // test is kept.
            StudioRuntimeUnity.playerPrefs ??= new StudioPlayerPrefs();
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = new SimulatedDeviceRack(receiver, remoteApi);
            // The list object stays inactive until its template and container are wired, so
            // Unity's enable callbacks don't run against empty fields.
            GameObject listObject = UnityHost.NewInactive("ConnectedPhoneApps");
            var entryTemplate = new GameObject("PhoneAppEntry");
            entryTemplate.AddComponent<ConnectedPhoneAppsEntry>();
            try
            {
                GameObject container = UnityHost.NewInactive("Container", listObject.transform);
                container.SetActive(true);
                var list = listObject.AddComponent<ConnectedPhoneAppsManager>();
                // The template and container are written into the component's private fields by
                // name.
                UnityHost.SetField(list, "prefabSource", entryTemplate);
                UnityHost.SetField(list, "container", container.transform);
                listObject.SetActive(true);
                // Clearing the shared notification log means Logged and Assert.Single see only
                // what this test produces.
                NotificationSystem.notifier.Notifications.Clear();

                await test(list, container.transform, rack);
            }
            finally
            {
                // Runs even when the test throws, so a failure doesn't leave the list, the
                // template or running device services behind for the next test.
                UnityEngine.Object.DestroyImmediate(listObject);
                UnityEngine.Object.DestroyImmediate(entryTemplate);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        /// <summary>
        /// Each poll first advances Unity by one 0.02 s frame, so the per-frame updates of the list
        /// and its entries happen while waiting.
        /// </summary>
        private static async Task RunFramesUntil(Func<bool> condition)
        {
            await SimulatedDesk.WaitUntil(() =>
            {
                UnityPlayerLoop.RunFrame(0.02f);
                return condition();
            });
        }

        /// <summary>
        /// Matches the whole message text exactly, for example "Face Capture app connected - iPhone
        /// of Ada".
        /// </summary>
        private static bool Logged(string message) => NotificationSystem.notifier.Notifications.Any(n => n.Message == message);

        // G5: a Face Capture app on the network is listed and announced with a Connect action; connecting pairs the app
        // with the signed-in user, and unpairing from its entry lets it go.
        [Fact]
        public Task DetectedPhoneAppIsListedPairedFromItsNotificationAndUnpaired()
        {
            return WithPhoneAppsList(async (list, container, rack) =>
            {
                SimulatedPhoneApp phone = rack.AddPhone("IP48", "iPhone of Ada");
                await RunFramesUntil(() => list.HasPhones);
                var entry = container.GetChild(0).GetComponent<ConnectedPhoneAppsEntry>();
                Assert.Equal("iPhone of Ada", entry.displayName);
                Assert.True(entry.ShowConnectButton);
                INotification detected = Assert.Single(NotificationSystem.notifier.Notifications, n => n.Message == "Face Capture app detected - iPhone of Ada");
                Assert.Equal("Connect", detected.ActionText);

                // Invoking the notification's action is the Connect path under test; here pairing
                // is not requested through the entry.
                detected.Action();

                // Both conditions are polled together, so the test doesn't move on from the entry
                // state before the notification is logged.
                await RunFramesUntil(() => entry.IsDevicePaired && Logged("Face Capture app connected - iPhone of Ada"));
                Assert.Equal(TeamBackendFixture.LOCAL_USER_ID, phone.PairedUserId);
                Assert.False(entry.IsDevicePairing);
                Assert.Equal("Click to unpair from app", entry.StatusMessage);

                entry.Unpair();

                await RunFramesUntil(() => !entry.IsDevicePaired && Logged("Face Capture app disconnected - iPhone of Ada"));
                Assert.False(phone.IsPaired);
                Assert.True(entry.ShowConnectButton);
            });
        }

        // G5: when the user refuses the request in the app, the entry stops waiting and offers to connect again.
        [Fact]
        public Task PairingRefusedInTheAppLeavesTheEntryUnpairedAndConnectable()
        {
            return WithPhoneAppsList(async (list, container, rack) =>
            {
                SimulatedPhoneApp phone = rack.AddPhone("IP49", "iPhone of Grace");
                phone.AcceptPairing = false;
                await RunFramesUntil(() => list.HasPhones);
                var entry = container.GetChild(0).GetComponent<ConnectedPhoneAppsEntry>();
                // Set if any value change is raised while the entry is pairing. The wait below can
                // then tell a request that started and was refused from one that never started.
                bool waitedForTheApp = false;
                entry.onValueChanged += (_, _) => waitedForTheApp |= entry.IsDevicePairing;

                entry.RequestPairing();

                await RunFramesUntil(() => waitedForTheApp && !entry.IsDevicePairing);
                Assert.False(entry.IsDevicePaired);
                Assert.False(phone.IsPaired);
                Assert.True(entry.ShowConnectButton);
                Assert.Equal("Click to send paring request", entry.StatusMessage);
            });
        }

        // G5: a paired app that stops announcing itself leaves the list, and the user is told it disconnected.
        [Fact]
        public Task PairedAppGoingSilentLeavesTheListWithANotification()
        {
            return WithPhoneAppsList(async (list, container, rack) =>
            {
                SimulatedPhoneApp phone = rack.AddPhone("IP50", "iPhone of Alan");
                await RunFramesUntil(() => list.HasPhones);
                var entry = container.GetChild(0).GetComponent<ConnectedPhoneAppsEntry>();
                entry.RequestPairing();
                await RunFramesUntil(() => entry.IsDevicePaired);

                // Disposing the simulated phone is what makes it go silent here.
                phone.Dispose();

                await RunFramesUntil(() => !list.HasPhones);
                Assert.Equal(0, container.childCount);
                Assert.True(Logged("Face Capture app disconnected - iPhone of Alan"));
            });
        }
    }
}
