/*
 * Drives the header panel inside a test host. One test covers the breadcrumb and scene menu for a
 * scene opened from the dashboard backend, renaming the scene, and the device button reacting to a
 * simulated suit. The other covers the settings button and a Command API key persisting in the
 * prefs file across reloads. The header and its panels are built by hand on an inactive root, with
 * serialized fields set through UnityHost.SetField, and each test destroys its roots in a finally
 * block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.Views.HeaderView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using DeviceSimulators;
using Entities;
using Entities.Animation;
using Entities.Components.Animation;
using Entities.Pipeline;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.HeaderView;
using Studio2.Tests.Actors;
using Studio2.Tests.Dashboard;
using Studio2.Tests.Preferences;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.SceneView
{
    [Collection(TeamBackendCollection.NAME)]
    public class HeaderPanelTests
    {
        /// <summary>
        /// Closing first makes every call rebuild the items from the current state; the names come
        /// back in menu order.
        /// </summary>
        private static List<string> OpenMenu(RightClickContextMenu menu)
        {
            menu.CloseContextMenu();
            menu.OpenContextMenu();
            return menu.MenuItems.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Single requires the name to appear exactly once in the last opened menu.
        /// </summary>
        private static void Click(RightClickContextMenu menu, string name) => menu.ClickMenuItem(menu.MenuItems.Single(x => x.Name == name));

        /// <summary>The header as its scene holds it, with its home and scene menus.</summary>
        private static HeaderPanel AddHeader(GameObject root, out RightClickContextMenu sceneMenu)
        {
            // The scene menu is handed back to the caller, and the home menu is wired in but never
            // opened by these tests.
            sceneMenu = root.AddComponent<RightClickContextMenu>();
            var header = root.AddComponent<HeaderPanel>();
            UnityHost.SetField(header, "homeContextMenu", root.AddComponent<RightClickContextMenu>());
            UnityHost.SetField(header, "activeSceneContextMenu", sceneMenu);
            return header;
        }

        // D7: the header names the opened scene's project and scene (and the open clip), its scene menu navigates, renames the scene
        // on the backend (the breadcrumb follows) and closes the scene;
        // the device button follows a suit connecting and tells of it in a toaster.
        [Fact]
        public async Task D7_HeaderBreadcrumbAndSceneMenu_DeviceButtonFollowsTheConnectingSuit()
        {
            await using var host = new SceneOutlinerHost();
            await host.Start();
            var root = UnityHost.NewInactive("Header");
            var header = AddHeader(root, out var sceneMenu);
            var deviceManager = root.AddComponent<DeviceManagerFloatingPanel>();
            // An empty panel dictionary leaves the device manager with no property panels.
            UnityHost.SetField(deviceManager, "_panels", new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel>());
            var devicesListHook = root.AddComponent<FloatingPanelHookOnRequest>();
            UnityHost.SetField(devicesListHook, "panelIdentity", FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);
            var deviceButton = root.AddComponent<HeaderDeviceManagerButton>();
            UnityHost.SetField(deviceButton, "_devicesListHook", devicesListHook);
            var nameInput = UnityHost.NewInactive("NameInput", root.transform).AddComponent<TMP_InputField>();
            nameInput.gameObject.SetActive(true);
            var assetPanel = root.AddComponent<CreateUpdateDashboardAssetPanel>();
            UnityHost.SetField(assetPanel, "nameInputField", nameInput);
            root.SetActive(true);
            try
            {
                // Project and scene are created on the backend first, because the header names
                // them from the opened scene.
                var project = await StudioRuntimeUnity.dashboardAPI.CreateProject("Shoot");
                var take = await StudioRuntimeUnity.dashboardAPI.CreateScene(project.project_id, "Take 1");
                var opening = StudioRuntimeUnity.OpenScene(take, SceneOpenSources.HOME_RECENT_SCENES, true);
                // The scene opens asynchronously, so frames run until the open task has finished
                // and the scene canvas is shown.
                await SceneOutlinerHost.RunFramesUntil(() => opening.IsCompleted && header.IsSceneCanvasShown);

                Assert.Equal("Shoot / ", header.MainName);
                Assert.Equal("Take 1", header.SecondaryName);
                var scene = StudioRuntimeUnity.sceneManager.GetActiveIStudioScene();
                var actor = EntityFactory.CreateEntityWithActorProfile();
                scene.world.AddEntity(actor);
                await SceneOutlinerHost.RunFramesUntil(() => ScenePresenter.instance.ActorHandler.GetActorsInScene().Count == 1);
                var clip = new ActorClip("Walk") { mainTarget = new ComponentReference(actor.GetComponent<AnimatableComponent>()) };
                scene.world.animation.sceneAnimationClips.Add(clip);
                ScenePresenter.instance.SetActiveClip(ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(clip.guid));
                // With a clip active, the scene name moves into the main part, giving "Shoot /
                // Take 1 / ", and the clip becomes the secondary name.
                Assert.Equal("Shoot / Take 1 / ", header.MainName);
                Assert.Equal("Walk", header.SecondaryName);
                // The clip is deselected so the menu below is read for the scene alone.
                ScenePresenter.instance.DeselectActiveClip();
                var items = OpenMenu(sceneMenu);
                Assert.Equal(new[] { "Enter presentation mode", "Close scene" }, items.Take(2));
                Click(sceneMenu, "Enter presentation mode");
                Assert.True(header.IsInPresentationMode);
                // The first item's label switches to Exit while presentation mode is on.
                Assert.Equal("Exit presentation mode", OpenMenu(sceneMenu)[0]);
                Click(sceneMenu, "Exit presentation mode");
                Assert.False(header.IsInPresentationMode);

                OpenMenu(sceneMenu);
                Click(sceneMenu, "Rename scene");
                // Renaming opens the asset panel with the current scene name already typed in.
                Assert.Equal("Take 1", nameInput.text);
                // The name is submitted twice, then the helper waits until the panel has finished
                // submitting.
                void TypeAndSubmit(string name)
                {
                    nameInput.text = name;
                    nameInput.OnSubmit(null);
                    nameInput.OnSubmit(null);
                    DashboardTests.WaitUntil(() => !assetPanel.IsSubmitting);
                }
                TypeAndSubmit(" ");
                Assert.True(assetPanel.IsVisible);   // a blank name is not sent
                TypeAndSubmit("Take 2");
                Assert.False(assetPanel.IsVisible);
                // The backend must then hold exactly one scene, named Take 2, and the breadcrumb
                // follows.
                Assert.Equal(new[] { "Take 2" }, DashboardSceneTileTests.BackendSceneNames(host.Runtime.Backend));
                Assert.Equal("Take 2", header.SecondaryName);

                header.GoToDashboardHome();
                Assert.True(header.IsDashboardHomeShown);
                // From the dashboard home, the scene menu's first item leads back to the scene.
                Assert.Equal("View scene", OpenMenu(sceneMenu)[0]);
                Click(sceneMenu, "View scene");
                Assert.True(header.IsSceneCanvasShown);

                Assert.False(deviceButton.HasConnectedDevices);
                // Notifications are cleared so the toaster check finds only the one raised by the
                // suit connecting.
                NotificationSystem.notifier.Notifications.Clear();
                using var rack = SimulatedDeviceRack.FromSpecification("smartsuit:SS55@wifi", host.Runtime.Devices.receiver, host.Runtime.Devices.remoteApi);
                // Frames run until the device button sees the suit and the notification with the
                // View action has appeared; that notification must be a success.
                await SceneOutlinerHost.RunFramesUntil(() => deviceButton.HasConnectedDevices &&
                                                             NotificationSystem.notifier.Notifications.Any(x => x.ActionText == "View"));
                Assert.Equal(NotificationType.Success, NotificationSystem.notifier.Notifications.Single(x => x.ActionText == "View").Type);

                OpenMenu(sceneMenu);
                Click(sceneMenu, "Close scene");
                await SceneOutlinerHost.RunFramesUntil(() => !header.IsSceneLoaded);
                // After closing, the header has no scene left, so the secondary name is null.
                Assert.Null(header.SecondaryName);
            }
            finally
            {
                Object.DestroyImmediate(root);
            }
        }

        // D7/A2: the header's settings button opens the studio settings; a Command API key typed there is saved at once, so
        // the next start reads it from the prefs file, and the setting's reset button puts the default back (saved too).
        [Fact]
        public async Task D7_SettingsButtonOpensTheStudioSettings_AChangedKeyIsKeptAtTheNextStart_AndItsResetRestoresTheDefault()
        {
            // The folder is declared before the host, so it is disposed after the host. Loading
            // prefs right away reads from the empty folder, which gives the defaults.
            using var folder = new PrefsFolder();
            StudioRuntimeUnity.LoadPlayerPrefs();
            await using var host = new ActorSceneHost();
            await host.Start();
            var root = UnityHost.NewInactive("Header");
            var header = AddHeader(root, out _);
            var settingsButton = root.AddComponent<Button>();
            var settings = UnityHost.NewInactive("StudioSettings");
            var panel = settings.AddComponent<StudioSettingsFloatingPanel>();
            var keyInput = UnityHost.NewInactive("CommandApiKey", settings.transform).AddComponent<TMP_InputField>();
            // Each control is bound by path to a member of the settings panel.
            keyInput.gameObject.AddComponent<UIPropertyBehaviourInputFieldTextMeshPro>().path = nameof(panel.CommandApiKey);
            var resetKey = UnityHost.NewInactive("ResetCommandApiKey", settings.transform).AddComponent<UIMethodEnumBehaviourButton>();
            // The reset button calls ResetSettingToDefault with COMMAND_API_KEY, passed as the
            // enum type's full name and the member's name.
            resetKey.path = nameof(panel.ResetSettingToDefault);
            resetKey.valueType = typeof(StudioSettingsEnum).FullName;
            resetKey.value = nameof(StudioSettingsEnum.COMMAND_API_KEY);
            keyInput.gameObject.SetActive(true);
            resetKey.gameObject.SetActive(true);
            settings.SetActive(true);
            root.SetActive(true);
            settingsButton.onClick.AddListener(header.OpenStudioSettings);   // the controls' bindings in the scene
            keyInput.onEndEdit.AddListener(panel.SetCommandApiKey);
            try
            {
                UnityHost.InFrame(settingsButton.onClick.Invoke);
                Assert.True(panel.IsVisible);
                // Opening the panel shows the default key in the input field.
                Assert.Equal(StudioSettingsOptions.DEFAULT_COMMAND_API_KEY, keyInput.text);

                // Select, type, deselect: TMP_InputField raises onEndEdit on deselect, which calls
                // SetCommandApiKey with the typed text.
                UnityHost.InFrame(() => { keyInput.OnSelect(null); keyInput.text = "s3cret"; keyInput.OnDeselect(null); });
                StudioRuntimeUnity.LoadPlayerPrefs();   // the next start
                // Reloading straight from the file must return the typed key, so setting it saved
                // the prefs without any separate save call.
                Assert.Equal("s3cret", StudioRuntimeUnity.playerPrefs.studioSettingsOptions.commandApiKey.Value);

                UnityHost.InFrame(resetKey.button.onClick.Invoke);
                // One more frame lets the input field show the restored default.
                UnityPlayerLoop.RunFrame(0.02f);
                Assert.Equal(StudioSettingsOptions.DEFAULT_COMMAND_API_KEY, keyInput.text);
                StudioRuntimeUnity.LoadPlayerPrefs();
                // After another reload from the file, every setting must be at its default, so the
                // reset was saved as well.
                Assert.True(StudioRuntimeUnity.playerPrefs.studioSettingsOptions.AreDefaultSettings());
            }
            finally
            {
                // The settings object is not a child of the header root, so it is destroyed
                // separately.
                Object.DestroyImmediate(settings);
                Object.DestroyImmediate(root);
            }
        }
    }
}
