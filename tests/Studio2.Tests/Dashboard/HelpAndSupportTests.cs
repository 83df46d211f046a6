/*
 * Checks the help menu's Wi-Fi recording entry against a simulated suit that streams over Wi-Fi.
 * Device services start on free ports, and a helper panel is built by hand with a single entry
 * placed in its entry list. The entry's text and state are then followed as the suit connects and
 * the entry is toggled twice. The new recording file is found by comparing the recordings folder
 * before and after the first toggle. The finally block turns recording off if it is still on,
 * destroys the panel and stops device services, so later tests start from the same runtime state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.UI.MultiImageButton;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using DeviceSimulators;
using Studio2.Scripts.DependencyInjection;
using Studio2.Tests.Devices;
using Studio2.Tests.UI;
using Xunit;

namespace Studio2.Tests.Dashboard
{
    /// <summary>
    /// xUnit runs tests that share a collection one after another, so these tests never overlap
    /// with the other device tests that use the same static runtime.
    /// </summary>
    [Collection("Devices")]
    public class HelpAndSupportTests
    {
        // B5: the help menu's Wi-Fi recording entry offers recording once a device streams; choosing it closes the menu and
        // records the device's packets into the log folder until it is chosen again.
        [Fact]
        public async Task TheHelpMenusRecordingEntryRecordsTheWifiDevicesPacketsIntoTheLogFolder()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            var root = UnityHost.NewInactive("HelperPanel");
            var entryObject = UnityHost.NewInactive("DriverRecordingEntry", root.transform);
            entryObject.AddComponent<MultiImageButton>();
            var entry = entryObject.AddComponent<GenericHelpAndSupportEntry>();
            entryObject.SetActive(true);
            var panel = root.AddComponent<HelperPanelFloatingPanel>();
            // The panel reaches its entries only through this list, so the entry has to be set in
            // it before the panel is activated.
            UnityHost.SetField(panel, "helpAndSupportEntries", new List<GenericHelpAndSupportEntry> { entry });
            root.SetActive(true);
            try
            {
                panel.OpenFloatingPanel();
                // With no device connected, the entry has nothing to record.
                Assert.Equal("No Wi-Fi devices to record", entry.DriverRecordingText);

                // The simulated suit has ID SS30, and the last assertion looks for that ID in the
                // recording.
                using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS30@wifi", receiver, remoteApi);
                await SimulatedDesk.WaitUntil(() => entry.CanEnableDriverRecording);
                Assert.Equal("Start Wi-Fi device recording", entry.DriverRecordingText);
                // Taking a snapshot of the existing files lets the new recording be picked out as
                // the single added file. On a clean machine the folder may not exist yet, so the
                // snapshot is empty.
                var earlierRecordings = Directory.Exists(StudioRuntimeUnity.DriverRecordingsPath)
                    ? Directory.GetFiles(StudioRuntimeUnity.DriverRecordingsPath) : new string[0];
                entry.ToggleDriverRecording();
                Assert.False(panel.IsVisible);
                Assert.Equal("Stop Wi-Fi device recording", entry.DriverRecordingText);
                var recording = Directory.GetFiles(StudioRuntimeUnity.DriverRecordingsPath).Except(earlierRecordings).Single();
                // The file can be created before any packet is written, so the test waits for
                // content.
                await SimulatedDesk.WaitUntil(() => new FileInfo(recording).Length > 0);

                panel.OpenFloatingPanel();
                entry.ToggleDriverRecording();
                Assert.False(entry.IsDriverRecordingEnabled);
                Assert.Contains("\"deviceId\":\"SS30\"", File.ReadLines(recording).First());
            }
            finally
            {
                // If an assertion fails while recording is on, recording is switched off here so
                // it does not carry over into later tests.
                if (StudioRuntimeUnity.IsDriverRecordingEnabled())
                {
                    StudioRuntimeUnity.ToggleDriverRecordingEnabled();
                }
                UnityEngine.Object.DestroyImmediate(root);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }
    }
}
