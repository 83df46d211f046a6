using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using DeviceLibrary;
using EntityTypes.Enums;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Tests.Capture;
using Studio2.Tests.Devices;
using Studio2.Tests.Team;
using Studio2.Tests.UI;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Actors
{
    /// <summary>
    /// The signed-in runtime (free plan) with the scene-view objects the actor and export panels talk to: icons, colours, 3D view (with the Coil Pro's prefabs),
    /// shortcuts and the scene presenter. The panels are added by the test, then <see cref="OpenScene"/> opens a scene through the
    /// scene manager.
    /// </summary>
    internal sealed class ActorSceneHost : IAsyncDisposable
    {
        /// <summary>
        /// Each host has its own backend, disposed last in DisposeAsync.
        /// </summary>
        private readonly TeamBackendFixture _backend = new TeamBackendFixture();
        private GameObject _visualizer, _shortcuts, _presenter;
        private SceneOutlinerPresenter _outliner;
        public StudioMixPanelTrackingManagerDummy Tracking { get; } = new StudioMixPanelTrackingManagerDummy();
        public IStudioScene Scene { get; private set; }
        public TeamBackendFixture Backend => _backend;
        /// <summary>Where the program's device services listen (for a simulated device rack).</summary>
        public (System.Net.IPEndPoint receiver, System.Net.IPEndPoint remoteApi) Devices { get; private set; }

        /// <summary>
        /// Order matters: sign in, start the device services, load prefs, register the injected
        /// managers, then start the scene services.
        /// </summary>
        public async Task Start()
        {
            await _backend.SignIn();
            // Free ports keep this host's device services from clashing with any other listener.
            Devices = await SimulatedDesk.StartDeviceServicesOnFreePorts();
            if (StudioRuntimeUnity.playerPrefs == null)
            {
                StudioRuntimeUnity.LoadPlayerPrefs();
            }
            // Registered before StartSceneServices, so the services started next can resolve them.
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, Tracking);
            DependencySolver.Register(StudioInjectionKey.IInputPairingManager, new InputPairingManager(Tracking, StudioRuntimeUnity.s_CommercialManager));
            StudioRuntimeUnity.StartSceneServices();
            // The 3D view gets its icon, colour and prefab configs while inactive, then is
            // activated.
            _visualizer = UnityHost.NewInactive("Entities3DView");
            UnityHost.SetField(_visualizer.AddComponent<StudioIconManager>(), "config", BlankIcons());
            UnityHost.SetField(_visualizer.AddComponent<StudioColorManager>(), "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = new ColorTheme() });
            WithCoilPrefabs(_visualizer.AddComponent<EntityVisualizer>());
            _visualizer.SetActive(true);
            _shortcuts = new GameObject("Shortcuts");
            _shortcuts.AddComponent<ShortcutsManager>();
            _presenter = UnityHost.NewInactive("ScenePresenter");
            _presenter.AddComponent<ScenePresenter>();
            _presenter.SetActive(true);
            // Torn down in DisposeAsync before the presenter's game object is destroyed.
            _outliner = new SceneOutlinerPresenter(new OutlinerList());
        }

        /// <summary>The Coil Pro's prefabs the scene gives the 3D view: a floor gradient and an inner radius sphere, each drawn with its material.</summary>
        internal static EntityVisualizer WithCoilPrefabs(EntityVisualizer visualizer)
        {
            // Each named prefab field gets a child object with a renderer and its own material.
            foreach (var field in new[] { "coilFloorGradientPrefab", "coilInnerRadiusPrefab" })
            {
                var prefab = UnityHost.NewInactive(field, visualizer.transform);
                prefab.AddComponent<MeshRenderer>().material = new Material();
                UnityHost.SetField(visualizer, field, prefab);
            }
            return visualizer;
        }

        /// <summary>The icon set the scene fills in: a blank sprite for every kind of entry, device, sync state and folder.</summary>
        private static StudioIconManagerConfig BlankIcons()
        {
            var blank = Sprite.Create(new Texture2D(), new Rect(0, 0, 4, 4), Vector2.zero);
            var icons = new StudioIconManagerConfig { defaultSprite = blank };
            // Every enum value gets an entry, so an icon lookup never misses a key.
            foreach (SceneElementType type in Enum.GetValues(typeof(SceneElementType)))
                icons.SceneEntryTypes[type] = blank;
            foreach (InputDevices device in Enum.GetValues(typeof(InputDevices)))
                icons.deviceIcons.inputDeviceIconsExtraSmall[device] = icons.deviceIcons.inputDeviceIconsSmall[device] = icons.deviceIcons.inputDeviceIconsLarge[device] = blank;
            foreach (InputDeviceTypes type in Enum.GetValues(typeof(InputDeviceTypes)))
                icons.deviceIcons.inputDeviceTypeIconsExtraSmall[type] = icons.deviceIcons.inputDeviceTypeIconsSmall[type] = icons.deviceIcons.inputDeviceTypeIconsLarge[type] = blank;
            foreach (SyncStatus status in Enum.GetValues(typeof(SyncStatus)))
                icons.connectionStatusIcons[status] = blank;
            // Both folder states, open and closed, are filled in.
            icons.folderIcons[true] = icons.folderIcons[false] = blank;
            return icons;
        }

        /// <param name="saved">When given, the scene's world as saved earlier: written to the scene's file, then loaded.</param>
        public IStudioScene OpenScene(string name, global::Entities.Persistence.World saved = null)
        {
            // The GUID suffix keeps scene ids unique, so reusing a name within a run never opens
            // an earlier scene's file.
            var sceneId = new SceneId(name + "-" + Guid.NewGuid());
            if (saved != null)
            {
                // The file is written before OpenScene, so opening the scene loads the saved
                // world.
                global::Entities.Persistence.Serializer.WorldSerializer.SaveWorldResource(StudioRuntimeUnity.sceneManager.GetWorldFilePath(sceneId), saved);
            }
            Scene = StudioRuntimeUnity.sceneManager.OpenScene(sceneId, new ProjectId("p"), name);
            return Scene;
        }

        /// <summary>
        /// Teardown runs roughly in reverse of Start. The backend is disposed only after the device
        /// services stop.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ScenePresenter.instance.DeselectActiveClip();   // the clip view is left (clip isolation ends) before the scene view goes
            // The outliner is torn down before the presenter's game object is destroyed.
            _outliner.TeardownPresenter();
            Object.DestroyImmediate(_presenter);
            Object.DestroyImmediate(_shortcuts);
            Object.DestroyImmediate(_visualizer);
            // A scene is closed only if OpenScene was called.
            if (Scene != null)
            {
                StudioRuntimeUnity.CloseScene(Scene.sceneId);
            }
            await StudioRuntimeUnity.StopDeviceServices();
            _backend.Dispose();
        }
    }
}
