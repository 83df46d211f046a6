using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Remote;
using Jalvorix;
using Jalvorix.Configuration;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.Devices;
using StudioRuntimes.Managers;

/// <summary>
/// The device services: the USB and Wi-Fi device managers, the devices connected through either, and the remote
/// (phone app) manager. The receiver address and ports come from the settings ("Devices" section).
/// </summary>
public partial class StudioRuntimeUnity
{
    public const string DEVICE_RECEIVER_HOST_SETTING = "Devices:Receiver:Host";
    public const string DEVICE_RECEIVER_PORT_SETTING = "Devices:Receiver:Port";
    public const string REMOTE_API_PORT_SETTING = "Devices:RemoteApi:Port";

    private static LiveDeviceFeed s_liveDeviceFeed;

    public static WiFiManager WifiManager { get; private set; }
    public static USBManager USBManager { get; private set; }
    public static RemoteApiDeviceManager RemoteApiDeviceManager { get; private set; }

    /// <summary>Every device connected over USB or Wi-Fi.</summary>
    public static EventList<IDevice> UsbAndWifiDevices { get; } = new EventList<IDevice>();

    public static string UsbLogFilePath => Path.Combine(LogFilePath, "USB");

    public static string DeviceServiceVersion => $"{WiFiDevice.DEVICE_SERVICE_PROTOCOL}";

    public static string DeviceServiceSHA =>
        typeof(WiFiManager).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

    /// <summary>
    /// Creates the device managers and starts listening for devices.
    /// </summary>
    public static async Task StartDeviceServices()
    {
        ISettings settings = SettingsManager.Current;
        IPAddress host = IPAddress.Parse(settings.GetValue(DEVICE_RECEIVER_HOST_SETTING, "127.0.0.1"));

        WifiManager = new WiFiManager(new IPEndPoint(host, settings.GetValue(DEVICE_RECEIVER_PORT_SETTING, 14041)));
        USBManager = new USBManager();
        RemoteApiDeviceManager = new RemoteApiDeviceManager(new IPEndPoint(host, settings.GetValue(REMOTE_API_PORT_SETTING, 14045)));
        DependencySolver.Register(StudioInjectionKey.IRemoteApiDeviceManager, RemoteApiDeviceManager);

        WifiManager.ConnectedDevices.onItemAdded += (_, device) => UsbAndWifiDevices.Add(device);
        WifiManager.ConnectedDevices.onItemRemoved += (_, device) => UsbAndWifiDevices.Remove(device);
        USBManager.ConnectedDevices.onItemAdded += (_, device) => UsbAndWifiDevices.Add(device);
        USBManager.ConnectedDevices.onItemRemoved += (_, device) => UsbAndWifiDevices.Remove(device);

        WifiManager.StartListening();
        await USBManager.StartListening();
    }

    /// <summary>
    /// Stops listening for devices and lets them go.
    /// </summary>
    public static async Task StopDeviceServices()
    {
        if (USBManager != null)
        {
            await USBManager.StopListening();
        }

        s_liveDeviceFeed?.Dispose();
        s_liveDeviceFeed = null;
        WifiManager?.Dispose();
        RemoteApiDeviceManager?.Dispose();
        DependencySolver.Register(StudioInjectionKey.IRemoteApiDeviceManager, null);
        UsbAndWifiDevices.Clear();
    }

    /// <summary>
    /// Feeds the devices into the world of each scene the scene manager opens.
    /// </summary>
    public static void FeedDevicesIntoOpenScenes(ISceneManager sceneManager)
    {
        sceneManager.onSceneLoaded += (_, scene) =>
        {
            s_liveDeviceFeed?.Dispose();
            s_liveDeviceFeed = new LiveDeviceFeed(WifiManager, RemoteApiDeviceManager, scene.world);
        };
        sceneManager.onSceneUnloaded += (_, _) =>
        {
            s_liveDeviceFeed?.Dispose();
            s_liveDeviceFeed = null;
        };
    }

    public static void OpenUsbDeviceLogFilesFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(UsbLogFilePath);
        CrossPlatform.OpenFolder(UsbLogFilePath);
    }
}
