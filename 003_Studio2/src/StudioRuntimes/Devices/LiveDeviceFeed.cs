/*
 * Turns device traffic into live animation input for one world. The constructor subscribes to the
 * Wi-Fi manager's device list and frame events and to the remote API's phone-app connections. It
 * then replays the devices already present, so they are handled like new ones. A Wi-Fi device gets
 * its entity and live action when it is added; a phone app gets them on its first face frame.
 * Frames are built on the thread that delivers them and stamped from one stopwatch, and every
 * world change this class makes is queued to the main thread. Dispose removes the subscriptions
 * but leaves the created entities and live actions in the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Numerics;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Abstractions.Remote;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.Animation;
using EntityTypes.LiveInputFrames;

namespace StudioRuntimes.Devices
{
    /// <summary>
    /// Brings the devices into a world: each connected Wi-Fi device (and a glove-ready suit's gloves) and each paired
    /// Face Capture app gets a live-input entity and live action, and the device's frames are pushed into that live
    /// action on the main thread.
    /// </summary>
    public class LiveDeviceFeed : IDisposable
    {
        /// <summary>The actor's bone each Smartsuit Pro sensor drives: the bone of the sensor's body segment.</summary>
        private static readonly Dictionary<SmartsuitMCUSensorType, HumanBodyBone> s_suitSensorBones = new Dictionary<SmartsuitMCUSensorType, HumanBodyBone>
        {
            [SmartsuitMCUSensorType.Hip] = HumanBodyBone.Hips, [SmartsuitMCUSensorType.Stomach] = HumanBodyBone.Spine,
            [SmartsuitMCUSensorType.Chest] = HumanBodyBone.Chest, [SmartsuitMCUSensorType.Neck] = HumanBodyBone.Neck,
            [SmartsuitMCUSensorType.Head] = HumanBodyBone.Head,
            [SmartsuitMCUSensorType.LeftShoulder] = HumanBodyBone.LeftShoulder, [SmartsuitMCUSensorType.LeftArm] = HumanBodyBone.LeftUpperArm,
            [SmartsuitMCUSensorType.LeftForearm] = HumanBodyBone.LeftLowerArm, [SmartsuitMCUSensorType.LeftHand] = HumanBodyBone.LeftHand,
            [SmartsuitMCUSensorType.RightShoulder] = HumanBodyBone.RightShoulder, [SmartsuitMCUSensorType.RightArm] = HumanBodyBone.RightUpperArm,
            [SmartsuitMCUSensorType.RightForearm] = HumanBodyBone.RightLowerArm, [SmartsuitMCUSensorType.RightHand] = HumanBodyBone.RightHand,
            [SmartsuitMCUSensorType.LeftThigh] = HumanBodyBone.LeftUpperLeg, [SmartsuitMCUSensorType.LeftShin] = HumanBodyBone.LeftLowerLeg,
            [SmartsuitMCUSensorType.LeftFoot] = HumanBodyBone.LeftFoot,
            [SmartsuitMCUSensorType.RightThigh] = HumanBodyBone.RightUpperLeg, [SmartsuitMCUSensorType.RightShin] = HumanBodyBone.RightLowerLeg,
            [SmartsuitMCUSensorType.RightFoot] = HumanBodyBone.RightFoot
        };

        private readonly WiFiManager _wifiManager;
        private readonly IRemoteApiDeviceManager _remoteApiDeviceManager;
        private readonly World _world;
        /// <summary>
        /// Started with the feed, so a frame's time is the seconds since construction. It is read
        /// when the frame arrives rather than when the main thread handles it, so queueing delay
        /// does not shift timestamps.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        public LiveDeviceFeed(WiFiManager wifiManager, IRemoteApiDeviceManager remoteApiDeviceManager, World world)
        {
            _wifiManager = wifiManager;
            _remoteApiDeviceManager = remoteApiDeviceManager;
            _world = world;
            _remoteApiDeviceManager.onDeviceConnected += RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected += RemoteApiDeviceManager_onDeviceDisconnected;
            // Phone apps that are already known go through the connect handler as if they had just
            // connected; that handler does not read the paired flag passed here.
            foreach (IJalvorixGenericDevice app in _remoteApiDeviceManager.GetDevices())
            {
                RemoteApiDeviceManager_onDeviceConnected(this, new DeviceConnectionUpdateArgs(app, app.isPaired));
            }

            _wifiManager.ConnectedDevices.onItemAdded += ConnectedDevices_onItemAdded;
            _wifiManager.ConnectedDevices.onItemRemoved += ConnectedDevices_onItemRemoved;
            _wifiManager.onFrameReceived += WifiManager_onFrameReceived;
            // Wi-Fi devices already in the list are replayed after subscribing. Repeated adds are
            // harmless because EnsureLiveAction skips a device id that already has a live action.
            foreach (IWiFiDevice device in _wifiManager.ConnectedDevices)
            {
                ConnectedDevices_onItemAdded(this, device);
            }
        }

        private void ConnectedDevices_onItemAdded(object sender, IWiFiDevice device)
        {
            // Creation waits for the main thread. A glove-ready suit also brings its two gloves,
            // and EnsureLiveAction ignores a glove slot that is null.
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

        private void RemoteApiDeviceManager_onDeviceConnected(object sender, DeviceConnectionUpdateArgs e)
        {
            // Only phone apps are followed; their live action is made on their first face frame,
            // not here.
            if (e.Device is RemotePhoneAppDevice app)
            {
                app.onFaceFrameReceived += App_onFaceFrameReceived;
            }
        }

        private void RemoteApiDeviceManager_onDeviceDisconnected(object sender, DeviceConnectionUpdateArgs e)
        {
            // The app's frames stop being handled and its live action is only marked not live, so
            // the entity stays. ?. covers an app that never sent a frame and so has no live
            // action.
            if (e.Device is RemotePhoneAppDevice app)
            {
                app.onFaceFrameReceived -= App_onFaceFrameReceived;
                AsyncThread.RunOnMainThread(() => _world.GetLiveActionByDeviceID(app.deviceId)?.SetDataReceiverLive(false));
            }
        }

        private void App_onFaceFrameReceived(object sender, Dictionary<string, float> blendshapes)
        {
            // The cast holds because this handler is attached only to RemotePhoneAppDevice
            // instances.
            var app = (RemotePhoneAppDevice)sender;
            var liveFrame = new LiveInputFrame(new TimeLong(_clock.Elapsed.TotalSeconds));
            foreach (KeyValuePair<string, float> blendshape in blendshapes)
            {
                liveFrame.blendshapes[blendshape.Key] = blendshape.Value;
            }

            AsyncThread.RunOnMainThread(() =>
            {
                // The first frame from an app creates its entity, named after the app, with a
                // face-capture component. The lookup below relies on AddLiveAction making the new
                // live action findable by the same device id.
                if (_world.GetLiveActionByDeviceID(app.deviceId) == null)
                {
                    var entity = new Entity(app.deviceName);
                    entity.AddComponent(new FaceCaptureComponent(app.deviceId));
                    AddLiveAction(entity);
                }

                _world.GetLiveActionByDeviceID(app.deviceId).PushFrame(liveFrame);
            });
        }

        private void ConnectedDevices_onItemRemoved(object sender, IWiFiDevice device)
        {
            // Removal marks the live action not live instead of removing it. A device that never
            // got one, because its type is not handled by EnsureLiveAction, is skipped by ?..
            AsyncThread.RunOnMainThread(() => _world.GetLiveActionByDeviceID(device.DeviceID)?.SetDataReceiverLive(false));
        }

        private void WifiManager_onFrameReceived(object sender, WiFiDeviceFrame frame)
        {
            var liveFrame = new LiveInputFrame(new TimeLong(_clock.Elapsed.TotalSeconds));
            // Rotations and sensor types are paired by index, and the loop stops at the shorter
            // array: 19 rotations with 18 types use 18 pairs. Sensors that map to no bone are
            // dropped.
            for (int i = 0; i < frame.Rotations.Length && i < frame.SensorTypes.Length; i++)
            {
                float[] q = frame.Rotations[i];
                string boneName = GetBoneName(frame.Device, frame.SensorTypes[i]);
                if (boneName != null)
                {
                    // q[0] is taken as W and q[1..3] as X, Y, Z, since Quaternion's constructor
                    // takes x, y, z, w. For example, q = [1, 0, 0, 0] becomes the identity (0, 0,
                    // 0, 1).
                    liveFrame.bones[boneName] = new BonePose(null, new Quaternion(q[1], q[2], q[3], q[0]));
                }
            }

            // A frame from a device without a live action is discarded by ?..
            AsyncThread.RunOnMainThread(() => _world.GetLiveActionByDeviceID(frame.Device.DeviceID)?.PushFrame(liveFrame));
        }

        /// <summary>
        /// The actor's bone a sensor's pose drives: a suit sensor the bone of its segment, a glove's wrist sensor the hand
        /// and its finger sensors the fingers of the glove's side; null for a sensor that drives no bone (the glove's arm
        /// sensor, which tracks in the Coil Pro's field).
        /// </summary>
        private static string GetBoneName(IDevice device, byte sensorType)
        {
            switch (device.GetInputDevice(false))
            {
                case InputDevices.Suit:
                    // A suit sensor missing from the table yields null; the Hip sensor, for
                    // example, gives "Hips".
                    return s_suitSensorBones.TryGetValue((SmartsuitMCUSensorType)sensorType, out HumanBodyBone bone) ? bone.ToString() : null;
                case InputDevices.Smartgloves:
                    bool isRight = device.GetInputDeviceType() == InputDeviceTypes.SmartgloveRight;
                    // Fingers are named by side plus sensor name, so the Index sensor of a right
                    // glove gives "RightIndex" and the wrist of a left glove gives "LeftHand".
                    return (SmartgloveMCUSensorName)sensorType switch
                    {
                        SmartgloveMCUSensorName.Wrist => (isRight ? HumanBodyBone.RightHand : HumanBodyBone.LeftHand).ToString(),
                        SmartgloveMCUSensorName.Thumb or SmartgloveMCUSensorName.Index or SmartgloveMCUSensorName.Middle
                            or SmartgloveMCUSensorName.Ring or SmartgloveMCUSensorName.Pinky => (isRight ? "Right" : "Left") + (SmartgloveMCUSensorName)sensorType,
                        _ => null
                    };
                default:
                    return "";
            }
        }

        private void EnsureLiveAction(IDevice device)
        {
            // This guard keeps repeated add events and replays to at most one entity per device
            // id.
            if (device == null || _world.GetLiveActionByDeviceID(device.DeviceID) != null)
            {
                return;
            }

            var entity = new Entity(DeviceLibraryHelper.GetDeviceDisplayName(device, true));
            InputDevices detailed = device.GetInputDevice(true);
            // The coarse device type chooses the component, and the detailed kind from
            // GetInputDevice(true) is passed into it. An unlisted type returns before anything is
            // added to the world.
            switch (device.GetInputDeviceType())
            {
                case InputDeviceTypes.BodyCapture:
                    entity.AddComponent(new SmartsuitProComponent(device.DeviceID, detailed));
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                case InputDeviceTypes.SmartgloveRight:
                    entity.AddComponent(new SmartglovesComponent(device.DeviceID, device.GetInputDeviceType() == InputDeviceTypes.SmartgloveRight, detailed));
                    break;
                case InputDeviceTypes.CoilPro:
                    entity.AddComponent(new CoilProComponent(device.DeviceID, detailed));
                    entity.AddComponent(new AnimatableComponent());   // the coil is shown and hidden in the scene view
                    break;
                default:
                    return;
            }

            AddLiveAction(entity);
        }

        private void AddLiveAction(Entity entity)
        {
            // Relies on the entity carrying a BaseLiveInputComponent, which each caller adds
            // first. The live action made from that component joins the scene's live actions.
            _world.AddEntity(entity);
            _world.animation.sceneLiveActions.Add(entity.GetComponent<BaseLiveInputComponent>().CreateLiveAction());
        }

        public void Dispose()
        {
            // Detaches the handlers the constructor attached; entities and live actions already
            // created are left in the world.
            _wifiManager.ConnectedDevices.onItemAdded -= ConnectedDevices_onItemAdded;
            _wifiManager.ConnectedDevices.onItemRemoved -= ConnectedDevices_onItemRemoved;
            _wifiManager.onFrameReceived -= WifiManager_onFrameReceived;
            _remoteApiDeviceManager.onDeviceConnected -= RemoteApiDeviceManager_onDeviceConnected;
            _remoteApiDeviceManager.onDeviceDisconnected -= RemoteApiDeviceManager_onDeviceDisconnected;
            // Face-frame handlers were attached per app, so each phone app still listed is
            // detached one by one.
            foreach (RemotePhoneAppDevice app in _remoteApiDeviceManager.GetDevices().OfType<RemotePhoneAppDevice>())
            {
                app.onFaceFrameReceived -= App_onFaceFrameReceived;
            }
        }
    }
}
