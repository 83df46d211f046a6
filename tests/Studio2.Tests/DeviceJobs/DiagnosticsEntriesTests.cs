/*
 * Checks the device manager's Diagnostics tab and its entries against simulated Wi-Fi suits,
 * against a Coil Pro world built in memory, and checks the performance indicator on its own. The
 * helpers host a colour manager with the signal colours, the sensor data and live performance
 * floating panels, and the tab itself. The tab has one suit entry and three glove entries, and
 * each entry has a sensor row per enum value plus hooks to the floating panels. Entries and rows
 * are found by GameObject name, and frames are run while waiting for streamed state. Each test
 * destroys what it built, and the Wi-Fi tests stop device services in finally.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using DeviceLibrary.Interfaces;
using DeviceSimulators;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Entities.Persistence;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Tests.Devices;
using Studio2.Tests.UI;
using StudioRuntimes.Devices;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.DeviceJobs
{
    [Collection("Devices")]
    public class DiagnosticsEntriesTests
    {
        /// <summary>
        /// These colours are put into the theme's success, error and warning signal tags, and the
        /// assertions compare against them.
        /// </summary>
        private static readonly Color s_streaming = Color.green;
        private static readonly Color s_hardwareFailure = Color.red;
        private static readonly Color s_warning = Color.yellow;

        /// <summary>The scene's colour manager with the signal colours of the theme.</summary>
        private static GameObject HostSignalColours()
        {
            // The theme also sets white primary text and a clear SignalNone. The root is returned
            // so the caller can destroy it.
            GameObject root = UnityHost.NewInactive("StudioColorManager");
            var theme = new ColorTheme();
            theme.uiColors[UIColorTags.SignalSuccessPrimary] = s_streaming;
            theme.uiColors[UIColorTags.SignalErrorPrimary] = s_hardwareFailure;
            theme.uiColors[UIColorTags.SignalWarningPrimary] = s_warning;
            theme.uiColors[UIColorTags.PrimaryTextNormal] = Color.white;
            theme.uiColors[UIColorTags.SignalNone] = Color.clear;
            UnityHost.SetField(root.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme });
            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// The hook object is named after the panel identity and points to the floating panel with
        /// that identity.
        /// </summary>
        private static FloatingPanelHookOnRequest Hook(Transform parent, FloatingPanelIdentity identity)
        {
            GameObject hookObject = UnityHost.NewInactive(identity + " hook", parent);
            var hook = hookObject.AddComponent<FloatingPanelHookOnRequest>();
            UnityHost.SetField(hook, "panelIdentity", identity);
            hookObject.SetActive(true);
            return hook;
        }

        /// <summary>
        /// Creates one row per enum value, named by its ToString so that Child can find it; for
        /// example, SmartsuitMCUSensorType.Chest gives a row named "Chest". Each row gets a
        /// RectTransform and a hook to the sensor data panel.
        /// </summary>
        private static SerializedDictionary<TSensor, DeviceSensorEntry> SensorEntries<TSensor>(Transform parent)
        {
            var entries = new SerializedDictionary<TSensor, DeviceSensorEntry>();
            foreach (TSensor sensor in Enum.GetValues(typeof(TSensor)))
            {
                GameObject sensorObject = UnityHost.NewInactive(sensor.ToString(), parent);
                sensorObject.AddComponent<RectTransform>();
                var entry = sensorObject.AddComponent<DeviceSensorEntry>();
                UnityHost.SetField(entry, "floatingPanelHookOnRequest", Hook(sensorObject.transform, FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL));
                sensorObject.SetActive(true);
                entries[sensor] = entry;
            }

            return entries;
        }

        /// <summary>
        /// The entry object is named after its type, which is how the suit entry is found later.
        /// Every entry gets a network health hook. A suit entry also gets suit sensor rows, its two
        /// hand rows taken from that same dictionary, and a CPU solver hook. Any other type gets
        /// glove sensor rows and a "Glove" container.
        /// </summary>
        private static T DiagnosticsEntry<T>(Transform parent) where T : DeviceDiagnosticsEntry
        {
            GameObject entryObject = UnityHost.NewInactive(typeof(T).Name, parent);
            var entry = entryObject.AddComponent<T>();
            UnityHost.SetField(entry, "deviceNetworkHealthTooltipHook", Hook(entryObject.transform, FloatingPanelIdentity.DEVICE_LIVE_PERFORMANCE_PANEL));
            if (entry is SmartsuitDiagnosticsEntry)
            {
                var sensors = SensorEntries<SmartsuitMCUSensorType>(entryObject.transform);
                UnityHost.SetField(entry, "sensors", sensors);
                UnityHost.SetField(entry, "leftHandSensor", sensors[SmartsuitMCUSensorType.LeftHand]);
                UnityHost.SetField(entry, "rightHandSensor", sensors[SmartsuitMCUSensorType.RightHand]);
                UnityHost.SetField(entry, "cpuSolverTooltipHook", Hook(entryObject.transform, FloatingPanelIdentity.DEVICE_LIVE_PERFORMANCE_PANEL));
            }
            else
            {
                UnityHost.SetField(entry, "sensors", SensorEntries<SmartgloveMCUSensorName>(entryObject.transform));
                UnityHost.SetField(entry, "gloveContainer", UnityHost.NewInactive("Glove", entryObject.transform));
            }

            entryObject.SetActive(true);
            return entry;
        }

        /// <summary>The device manager's Diagnostics tab with its suit and glove entries, and the floating panels they use.</summary>
        private static DeviceManagerDiagnosticsPanel HostDiagnosticsTab(out DeviceSensorsDataPanel sensorPanel, out DeviceLivePerformanceTooltipPanel performancePanel)
        {
            StudioUIManager.uiContextManager.SetIsInClipIsolationMode(false);   // live, not a clip another test left active
            // The performance panel is a child of the sensor data object, so destroying
            // sensorPanel.gameObject removes both panels.
            GameObject floating = UnityHost.NewInactive("DeviceSensorsData");
            floating.AddComponent<RectTransform>();
            sensorPanel = floating.AddComponent<DeviceSensorsDataPanel>();
            GameObject performanceObject = UnityHost.NewInactive("DeviceLivePerformance", floating.transform);
            performancePanel = performanceObject.AddComponent<DeviceLivePerformanceTooltipPanel>();
            performanceObject.SetActive(true);
            floating.SetActive(true);

            // The three glove entries share the name "SmartgloveDiagnosticsEntry", so Child by
            // name would only ever find the first of them.
            var tab = DeviceManagerTests.HostPanel<DeviceManagerDiagnosticsPanel>("DeviceManagerDiagnosticsPanel");
            UnityHost.SetField(tab, "smartsuitDiagnosticsEntry", DiagnosticsEntry<SmartsuitDiagnosticsEntry>(tab.transform));
            UnityHost.SetField(tab, "smartgloveDiagnosticsEntry", DiagnosticsEntry<SmartgloveDiagnosticsEntry>(tab.transform));
            UnityHost.SetField(tab, "suitGloveReadyLeftDiagnosticsEntry", DiagnosticsEntry<SmartgloveDiagnosticsEntry>(tab.transform));
            UnityHost.SetField(tab, "suitGloveReadyRightDiagnosticsEntry", DiagnosticsEntry<SmartgloveDiagnosticsEntry>(tab.transform));
            return tab;
        }

        /// <summary>
        /// Scans only the direct children and returns the first name match, or null if none
        /// matches.
        /// </summary>
        private static T Child<T>(Component parent, string name) where T : Component
        {
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                Transform child = parent.transform.GetChild(i);
                if (child.gameObject.name == name)
                {
                    return child.GetComponent<T>();
                }
            }

            return null;
        }

        /// <summary>
        /// Each poll runs one 0.02 s player-loop frame before checking, so state that updates per
        /// frame can move forward while the test waits.
        /// </summary>
        private static async Task RunFramesUntil(Func<bool> condition)
        {
            await SimulatedDesk.WaitUntil(() =>
            {
                UnityPlayerLoop.RunFrame(0.02f);
                return condition();
            });
        }

        // G4: the Diagnostics tab of a suit on Wi-Fi shows each sensor's streamed state; a sensor failing turns its entry
        // red while the suit streams, and pointing at it shows its data, saturation included, in the sensor data panel;
        // once destroyed, the suit entry stops listening.
        [Fact]
        public async Task StreamedSensorStatesOfASuitShowInItsDiagnosticsEntries()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS46@wifi", receiver, remoteApi);
            GameObject colours = null;
            try
            {
                IWiFiDevice wifiSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.WifiManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                DeviceManagerTests.HostIcons(wifiSuit);
                colours = HostSignalColours();
                var tab = HostDiagnosticsTab(out DeviceSensorsDataPanel sensorPanel, out _);
                var suitEntry = Child<SmartsuitDiagnosticsEntry>(tab, nameof(SmartsuitDiagnosticsEntry));

                // Selecting the Wi-Fi suit, with no USB device, fills the suit entry at once: the
                // sensors start out green and have no tooltip.
                tab.SetSelectedDevice(null, wifiSuit);

                Assert.True(suitEntry.IsSmartsuitPro2);
                Assert.Equal("Smartsuit Pro (SS46)", suitEntry.DeviceName);
                Assert.True(suitEntry.HasDiagnosticsData());
                DeviceSensorEntry chest = Child<DeviceSensorEntry>(suitEntry, "Chest");
                Assert.Equal(s_streaming, chest.SensorColor);
                Assert.Null(chest.SensorTooltipText);

                SimulatedDevice simulated = rack.Devices.Single();
                // The test expects status 2 on the chest sensor to show as the hardware-failure
                // colour.
                simulated.Sensors[(int)SmartsuitMCUSensorType.Chest].Status = 2;
                await RunFramesUntil(() => chest.SensorColor == s_hardwareFailure);

                chest.OnPointerEnter();

                Assert.True(sensorPanel.IsVisible);
                // Pointing at the chest row opens the sensor data panel on that sensor's ID.
                Assert.Equal("SS46-S02", sensorPanel.SensorId);
                Assert.Equal("OK", sensorPanel.GyroscopeSaturatedValue);
                simulated.Sensors[(int)SmartsuitMCUSensorType.Chest].GyroscopeSaturated = true;
                // The panel follows the streamed saturation flag and shows it in the warning
                // colour.
                await RunFramesUntil(() => sensorPanel.GyroscopeSaturatedValue == "Oversaturated");
                Assert.Equal(s_warning, sensorPanel.GyroscopeSaturatedColor);

                chest.OnPointerExit();

                // Leaving the row hides the panel and clears its sensor.
                Assert.False(sensorPanel.IsVisible);
                Assert.Null(sensorPanel.SensorId);
                tab.ResetPanel();
                int refreshesOnceDestroyed = 0;
                suitEntry.onValueChanged += (_, _) => refreshesOnceDestroyed++;
                UnityEngine.Object.DestroyImmediate(tab.gameObject);
                // The debug flag is flipped twice, which leaves the shared static value as it was.
                // A live entry would refresh on each flip, but the destroyed entry must not count
                // any refresh.
                HideFeaturesManager.liveInputDebugInfo.isVisible.Value = !HideFeaturesManager.liveInputDebugInfo.isVisible.Value;
                HideFeaturesManager.liveInputDebugInfo.isVisible.Value = !HideFeaturesManager.liveInputDebugInfo.isVisible.Value;
                Assert.Equal(0, refreshesOnceDestroyed);
                UnityEngine.Object.DestroyImmediate(sensorPanel.gameObject);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(colours);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G4: the Diagnostics tab of a glove-ready suit shows its integrated gloves in their own entries, with their
        // sensors' states, and hides the suit's own hand sensors; the next suit opened shows only its own gloves.
        [Fact]
        public async Task GloveReadySuitShowsItsIntegratedGlovesInTheGloveEntries()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit-gloveready:SS48@wifi", receiver, remoteApi);
            GameObject colours = null;
            try
            {
                IWiFiDevice wifiSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.WifiManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                DeviceManagerTests.HostIcons(wifiSuit);
                colours = HostSignalColours();
                var tab = HostDiagnosticsTab(out DeviceSensorsDataPanel sensorPanel, out _);
                var suitEntry = Child<SmartsuitDiagnosticsEntry>(tab, nameof(SmartsuitDiagnosticsEntry));

                tab.SetSelectedDevice(null, wifiSuit);
                // The test expects status 1 on the right glove's index sensor to turn that row to
                // the warning colour.
                rack.Devices.Single().GloveRight.Sensors[(int)SmartgloveMCUSensorName.Index].Status = 1;

                Assert.True(tab.IsGloveReadySuit);
                Assert.False(tab.HasInvalidSmartglovesPair);
                // A glove-ready suit hides its own hand sensor rows.
                Assert.False(Child<DeviceSensorEntry>(suitEntry, nameof(SmartsuitMCUSensorType.LeftHand)).gameObject.activeSelf);
                // The glove entries are gathered by component instead of by name. Of the three
                // glove entries, the two showing a device are kept.
                var gloveEntries = Enumerable.Range(0, tab.transform.childCount).Select(i => tab.transform.GetChild(i).GetComponent<SmartgloveDiagnosticsEntry>()).Where(e => e != null && e.HasConnectedDevice()).ToList();
                Assert.Equal(2, gloveEntries.Count);
                Assert.All(gloveEntries, e => Assert.True(e.IsSmartglove));
                SmartgloveDiagnosticsEntry right = gloveEntries.Single(e => e.DeviceName.Contains("SS48R"));
                Assert.Equal(s_streaming, Child<DeviceSensorEntry>(right, nameof(SmartgloveMCUSensorName.Wrist)).SensorColor);
                await RunFramesUntil(() => Child<DeviceSensorEntry>(right, nameof(SmartgloveMCUSensorName.Index)).SensorColor == s_warning);

                SimulatedDevice rightOnly = SimulatedDeviceRack.Create("smartsuit-gloveready", "SS51");
                // This second suit has only its right glove.
                rightOnly.GloveLeft = null;
                rack.Add(rightOnly, false, true);
                IWiFiDevice secondSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.WifiManager.ConnectedDevices.FirstOrDefault(d => d.DeviceID == "SS51" && d.HasInitialized));
                tab.ResetPanel();
                tab.SetSelectedDevice(null, secondSuit);
                // The same entry objects, read again after the reset, now show only SS51's right
                // glove.
                Assert.Equal(new[] { "Smartgloves (SS51R)" }, gloveEntries.Where(e => e.HasConnectedDevice()).Select(e => e.DeviceName));

                tab.ResetPanel();
                UnityEngine.Object.DestroyImmediate(tab.gameObject);
                UnityEngine.Object.DestroyImmediate(sensorPanel.gameObject);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(colours);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        // G4: the suit entry of a live suit follows its live performance: the network health and CPU solver labels take
        // the colour of their indicators, and their tooltips show the indicator's title and verdict.
        [Fact]
        public async Task LiveSuitEntryShowsItsNetworkAndSolverPerformanceInItsTooltips()
        {
            var (receiver, remoteApi) = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS47@wifi", receiver, remoteApi);
            var world = new World("Live");
            // The feed connects the Wi-Fi and remote API managers to the world and creates a live
            // action per device. It is disposed by using.
            using var feed = new LiveDeviceFeed(StudioRuntimeUnity.WifiManager, StudioRuntimeUnity.RemoteApiDeviceManager, world);
            GameObject colours = null;
            try
            {
                IWiFiDevice wifiSuit = await SimulatedDesk.WaitFor(() => StudioRuntimeUnity.WifiManager.ConnectedDevices.FirstOrDefault(d => d.HasInitialized));
                DeviceManagerTests.HostIcons(wifiSuit);
                colours = HostSignalColours();
                var tab = HostDiagnosticsTab(out DeviceSensorsDataPanel sensorPanel, out DeviceLivePerformanceTooltipPanel performancePanel);
                var suitEntry = Child<SmartsuitDiagnosticsEntry>(tab, nameof(SmartsuitDiagnosticsEntry));
                // The entry needs a live action that is already receiving data.
                await RunFramesUntil(() => world.GetLiveActionByDeviceID("SS47")?.IsDataReceiverLive() == true);

                suitEntry.SetLiveDiagnosticsDevice(world.GetLiveActionByDeviceID("SS47"));
                // Both labels start at "0%", so the test waits until streamed data has moved each
                // of them.
                await RunFramesUntil(() => suitEntry.NetworkHealthPercentLabel != "0%" && suitEntry.CpuSolverHealthPercentLabel != "0%");

                Assert.True(suitEntry.ShowLiveData);
                // The network tooltip shows its title in the same colour as the label.
                suitEntry.OpenNetworkHealthTooltip();
                Assert.True(performancePanel.IsVisible);
                Assert.Equal("Packets (WiFi)", performancePanel.Title);
                Assert.Equal(suitEntry.NetworkHealthLabelColor, performancePanel.ContentColor);
                suitEntry.CloseNetworkHealthTooltip();
                Assert.False(performancePanel.IsVisible);

                suitEntry.OpenCpuSolverTooltip();
                Assert.Equal("Solver (CPU)", performancePanel.Title);
                Assert.Equal(suitEntry.CpuSolverHealthLabelColor, performancePanel.ContentColor);
                suitEntry.CloseCpuSolverTooltip();

                tab.ResetPanel();
                UnityEngine.Object.DestroyImmediate(tab.gameObject);
                UnityEngine.Object.DestroyImmediate(sensorPanel.gameObject);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(colours);
                await StudioRuntimeUnity.StopDeviceServices();
            }
        }

        /// <summary>
        /// Creates an active list component that spawns rowPrefab as its rows.
        /// </summary>
        private static T ListOf<T>(Transform parent, string name, GameObject rowPrefab) where T : Component
        {
            GameObject listObject = UnityHost.NewInactive(name, parent);
            var list = listObject.AddComponent<T>();
            UnityHost.SetField(list, "prefabSource", rowPrefab);
            listObject.SetActive(true);
            return list;
        }

        // G4: a Coil Pro's diagnostics tell whether it is live from the gloves in its field, and list the paired ones with
        // their signal, on their own and under the actor they are paired to.
        [Fact]
        public void CoilProDiagnosticsListThePairedGlovesInItsFieldWithTheirSignal()
        {
            // The world holds a Coil Pro entity and an actor entity, each with one component.
            var world = new World("Coil");
            var coil = new CoilProComponent("CP-1");
            var actor = new NewtonComponent();
            foreach (var (name, component) in new (string, EntityComponent)[] { ("Coil Pro", coil), ("Actor", actor) })
            {
                var entity = new Entity(name);
                entity.AddComponent(component);
                world.AddEntity(entity);
            }
            // The row objects are active scene objects used as prefabs, and the actor row carries
            // its own nested glove list.
            GameObject gloveRow = UnityHost.NewInactive("GloveRow");
            gloveRow.AddComponent<CoilProDiagnosticsPairedDeviceEntry>();
            gloveRow.SetActive(true);
            GameObject actorRow = UnityHost.NewInactive("ActorRow");
            var actorRowGloves = ListOf<CoilProDiagnosticsPairedDevicesInstancer>(actorRow.transform, "Gloves", gloveRow);
            UnityHost.SetField(actorRow.AddComponent<CoilProDiagnosticsPairedActorEntry>(), "_pairedDevicesInstancer", actorRowGloves);
            actorRow.SetActive(true);
            GameObject root = UnityHost.NewInactive("CoilProDiagnostics");
            var entry = root.AddComponent<CoilProDiagnosticsEntry>();
            UnityHost.SetField(entry, "_connectedSmartglovesInstancer", ListOf<CoilProDiagnosticsPairedDevicesInstancer>(root.transform, "Gloves", gloveRow));
            UnityHost.SetField(entry, "_pairedActorsInstancer", ListOf<CoilProDiagnosticsPairedActorsInstancer>(root.transform, "Actors", actorRow));
            root.SetActive(true);

            entry.SetCoilAndInitialize(coil);

            // Before any glove is in its field, the Coil Pro counts as not detected.
            Assert.Equal("No Coil Pro detected", entry.ConnectionStatus);
            foreach (var (id, isRight) in new[] { ("SG-L", false), ("SG-R", true) })
            {
                var gloveEntity = new Entity(id);
                var glove = new SmartglovesComponent(id, isRight);
                gloveEntity.AddComponent(glove);
                world.AddEntity(gloveEntity);
                // Each glove is assigned to the coil and gets a live action that the pairing can
                // use.
                glove.AssignCoilPro(coil);
                world.animation.sceneLiveActions.Add(new SmartgloveLiveAction(id, id, gloveEntity, isRight));
            }
            // Only the left glove is paired with the actor, while the right glove stays in the
            // field unpaired.
            world.SetPairing(actor, LayerRole.GloveL, world.GetLiveActionByDeviceID("SG-L"));
            // The entry is initialized again to pick up the gloves, and one frame is run so it can
            // build its rows.
            entry.SetCoilAndInitialize(coil);
            UnityPlayerLoop.RunFrame(0.02f);

            Assert.Equal("Connected", entry.ConnectionStatus);
            var rows = root.GetComponentsInChildren<CoilProDiagnosticsPairedDeviceEntry>();
            // The paired left glove appears twice, once in the coil's list and once under the
            // actor. The unpaired right glove appears nowhere, and neither glove has a signal.
            Assert.Equal(2, rows.Length);
            Assert.All(rows, row => Assert.Equal(("Smartgloves (SG-L)", "No signal"), (row.displayName, row.StatusText)));
            UnityEngine.Object.DestroyImmediate(root);
            UnityEngine.Object.DestroyImmediate(actorRow);
            UnityEngine.Object.DestroyImmediate(gloveRow);
        }

        // G4: a performance indicator is poor below half of the expected rate, can be improved below 99 % and good above.
        [Theory]
        [InlineData(49, "Poor performance - improve your network conditions.")]
        [InlineData(50, "Network conditions can be improved.")]
        [InlineData(99, "Everything's looking good.")]
        public void NetworkHealthIndicatorJudgesThePercentOfFramesArriving(int percent, string verdict)
        {
            GameObject colours = HostSignalColours();
            var indicator = new DevicePerformanceIndicator(DevicePerformanceTypes.NetworkHealth);

            indicator.UpdateIndicatorPerformancePercent(percent);

            Assert.Equal(verdict, indicator.content);
            // The expected colour follows the same cut-offs as the verdict. For example, 49 is
            // below 50 and gives the error colour, 50 gives the warning colour, and 99 gives the
            // success colour.
            Assert.Equal(percent < 50 ? s_hardwareFailure : percent < 99 ? s_warning : s_streaming, indicator.contentColor);
            UnityEngine.Object.DestroyImmediate(colours);
        }
    }
}
