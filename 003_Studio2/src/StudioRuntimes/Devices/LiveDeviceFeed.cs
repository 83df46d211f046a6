using System;
using System.Diagnostics;
using System.Numerics;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components.LiveInput;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.LiveInputFrames;

namespace StudioRuntimes.Devices
{
    /// <summary>
    /// Brings the Wi-Fi devices into a world: each connected device (and a glove-ready suit's gloves) gets a live-input
    /// entity and live action, and the device's frames are pushed into that live action on the main thread.
    /// </summary>
    public class LiveDeviceFeed : IDisposable
    {
        private readonly WiFiManager _wifiManager;
        private readonly World _world;
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        public LiveDeviceFeed(WiFiManager wifiManager, World world)
        {
            _wifiManager = wifiManager;
            _world = world;
            _wifiManager.ConnectedDevices.onItemAdded += ConnectedDevices_onItemAdded;
            _wifiManager.ConnectedDevices.onItemRemoved += ConnectedDevices_onItemRemoved;
            _wifiManager.onFrameReceived += WifiManager_onFrameReceived;
            foreach (IWiFiDevice device in _wifiManager.ConnectedDevices)
            {
                ConnectedDevices_onItemAdded(this, device);
            }
        }

        private void ConnectedDevices_onItemAdded(object sender, IWiFiDevice device)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                EnsureLiveAction(device);
                if (device is ISmartsuitProDevice { IsGloveReadySuit: true } suit)
                {
                    EnsureLiveAction(suit.ConnectedGloveLeft);
                    EnsureLiveAction(suit.ConnectedGloveRight);
                }
            });
        }

        private void ConnectedDevices_onItemRemoved(object sender, IWiFiDevice device)
        {
            AsyncThread.RunOnMainThread(() => _world.GetLiveActionByDeviceID(device.DeviceID)?.SetDataReceiverLive(false));
        }

        private void WifiManager_onFrameReceived(object sender, WiFiDeviceFrame frame)
        {
            var liveFrame = new LiveInputFrame(new TimeLong(_clock.Elapsed.TotalSeconds));
            InputDevices family = frame.Device.GetInputDevice(false);
            for (int i = 0; i < frame.Rotations.Length && i < frame.SensorTypes.Length; i++)
            {
                float[] q = frame.Rotations[i];
                liveFrame.bones[GetBoneName(family, frame.SensorTypes[i])] = new BonePose(Vector3.Zero, new Quaternion(q[1], q[2], q[3], q[0]));
            }

            AsyncThread.RunOnMainThread(() => _world.GetLiveActionByDeviceID(frame.Device.DeviceID)?.PushFrame(liveFrame));
        }

        private static string GetBoneName(InputDevices family, byte sensorType)
        {
            return family is InputDevices.Suit or InputDevices.Smartgloves ? DeviceLibraryHelper.GetSensorDisplayName(family, sensorType) : "";
        }

        private void EnsureLiveAction(IDevice device)
        {
            if (device == null || _world.GetLiveActionByDeviceID(device.DeviceID) != null)
            {
                return;
            }

            string name = DeviceLibraryHelper.GetDeviceDisplayName(device, true);
            var entity = new Entity(name);
            InputDevices detailed = device.GetInputDevice(true);
            BaseLiveAction action;
            switch (device.GetInputDeviceType())
            {
                case InputDeviceTypes.BodyCapture:
                    entity.AddComponent(new SmartsuitProComponent(device.DeviceID, detailed));
                    action = new BodyCaptureLiveAction(name, device.DeviceID, entity);
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                case InputDeviceTypes.SmartgloveRight:
                    bool isRight = device.GetInputDeviceType() == InputDeviceTypes.SmartgloveRight;
                    entity.AddComponent(new SmartglovesComponent(device.DeviceID, isRight, detailed));
                    action = new SmartgloveLiveAction(name, device.DeviceID, entity, isRight);
                    break;
                case InputDeviceTypes.CoilPro:
                    entity.AddComponent(new CoilProComponent(device.DeviceID, detailed));
                    action = new CoilProLiveAction(name, device.DeviceID, entity);
                    break;
                default:
                    return;
            }

            _world.AddEntity(entity);
            _world.animation.sceneLiveActions.Add(action);
        }

        public void Dispose()
        {
            _wifiManager.ConnectedDevices.onItemAdded -= ConnectedDevices_onItemAdded;
            _wifiManager.ConnectedDevices.onItemRemoved -= ConnectedDevices_onItemRemoved;
            _wifiManager.onFrameReceived -= WifiManager_onFrameReceived;
        }
    }
}
