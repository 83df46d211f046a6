/*
 * Tracks Wi-Fi devices from the packets MotionEngineListener delivers. A "frame" packet from an
 * unknown device id creates, lists and initializes a device, and later frames update it. "reply"
 * packets complete the device's pending command. A timer ticking every quarter of
 * DEVICE_TIMEOUT_MS removes devices silent longer than the timeout, skipping blacklisted
 * addresses, and stopping the listener removes all devices. Each frame is raised again as
 * onFrameReceived, with glove rotations optionally smoothed per device. _lock guards the
 * blacklist, the smoothing flag and the rotation history, which the timer, receive-loop and caller
 * threads all reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// The devices streaming to this computer over Wi-Fi: a device appears with its first frame, is initialized, and is
    /// removed when its frames stop. The packets of a blacklisted address are ignored while its devices are kept. Live frames are handed on, glove rotations smoothed
    /// when hands smoothing is enabled.
    /// </summary>
    public class WiFiManager : IDeviceManager, IDisposable
    {
        /// <summary>
        /// With 2000 ms and a tick every 500 ms, a device is removed between 2000 and about 2500 ms
        /// after its last packet.
        /// </summary>
        public const int DEVICE_TIMEOUT_MS = 2000;
        /// <summary>
        /// The weight of the new rotation in Blend: 0.5 moves the smoothed value halfway toward
        /// each new sample.
        /// </summary>
        public const float HANDS_SMOOTHING_FACTOR = 0.5f;

        private readonly ILogger _logger = Logger.GetLogger<WiFiManager>();
        private readonly object _lock = new object();
        private readonly HashSet<IPAddress> _blacklist = new HashSet<IPAddress>();
        /// <summary>
        /// Last smoothed rotations per device id, which the next Blend starts from; cleared
        /// whenever smoothing is toggled and per device on removal.
        /// </summary>
        private readonly Dictionary<string, float[][]> _smoothedRotations = new Dictionary<string, float[][]>();
        private readonly Timer _timeoutTimer;
        private bool _handsSmoothingEnabled;

        public MotionEngineListener MotionEngineListener { get; }
        public EventList<IWiFiDevice> ConnectedDevices { get; } = new EventList<IWiFiDevice>();

        public event EventHandler<IWiFiDevice> onDeviceEmfResidualStateChanged;
        public event EventHandler<WiFiDeviceFrame> onFrameReceived;

        public IEnumerable<IDevice> GetDevices() => ConnectedDevices;

        public WiFiManager(IPEndPoint receiverEndPoint)
        {
            MotionEngineListener = new MotionEngineListener(receiverEndPoint);
            MotionEngineListener.onPacketReceived += OnPacketReceived;
            // A stop empties the list, since no device packets can arrive without the socket.
            MotionEngineListener.onRunningStateChanged += (_, running) =>
            {
                if (!running)
                {
                    RemoveDevices(_ => true);
                }
            };
            // The callback runs on a thread-pool thread, with its first tick after 500 ms. The
            // cast relies on CreateDevice building every listed device.
            _timeoutTimer = new Timer(_ => RemoveDevices(d => !IsBlacklisted(d.IPAddress) &&
                    (DateTime.UtcNow - ((WiFiDevice)d).LastPacketTime).TotalMilliseconds > DEVICE_TIMEOUT_MS),
                null, DEVICE_TIMEOUT_MS / 4, DEVICE_TIMEOUT_MS / 4);
        }

        public void StartListening() => MotionEngineListener.StartDeviceDriver();

        public void StopListening() => MotionEngineListener.StopDeviceDriver();

        /// <summary>
        /// Ignores the packets of this address (e.g. while the device is updated over USB); its devices stay listed.
        /// </summary>
        public void BlacklistIPAddress(IPAddress address)
        {
            lock (_lock)
            {
                // Blacklisted addresses are also exempt from the timeout, so their devices stay
                // listed while their packets are ignored.
                _blacklist.Add(address);
            }
        }

        /// <summary>
        /// Takes the packets of this address again; its devices get the usual time to send before they count as gone.
        /// </summary>
        public void UnBlacklistIPAddress(IPAddress address)
        {
            lock (_lock)
            {
                _blacklist.Remove(address);
            }

            foreach (WiFiDevice device in ConnectedDevices.Where(d => d.IPAddress.Equals(address)).Cast<WiFiDevice>())
            {
                // Resetting LastPacketTime gives these devices a full DEVICE_TIMEOUT_MS to send
                // again. Otherwise a device blacklisted for longer than the timeout would be
                // removed on the next tick.
                device.MarkPacketReceived();
            }
        }

        private bool IsBlacklisted(IPAddress address)
        {
            lock (_lock)
            {
                return _blacklist.Contains(address);
            }
        }

        public void SetHandsSmoothingEnabled(bool enabled)
        {
            lock (_lock)
            {
                _handsSmoothingEnabled = enabled;
                // Clearing the history makes each device's next frame start fresh instead of
                // blending with rotations from before the toggle.
                _smoothedRotations.Clear();
            }
        }

        private void OnPacketReceived(IPEndPoint sender, JObject packet)
        {
            // The device id comes from state.deviceId, falling back to a top-level deviceId for
            // packets without a state.
            string deviceId = (string)packet["state"]?["deviceId"] ?? (string)packet["deviceId"];
            if (IsBlacklisted(sender.Address) || string.IsNullOrEmpty(deviceId))
            {
                return;
            }

            // The lookup is by id, not address, so a device sending from a new address keeps its
            // entry and its EndPoint is updated.
            var device = (WiFiDevice)ConnectedDevices.Find(x => x.DeviceID == deviceId);
            // Packet types other than "reply" and "frame" are ignored, and a reply for an unlisted
            // device is dropped.
            switch ((string)packet["type"])
            {
                case "reply":
                    device?.OnReplyPacket(packet);
                    break;
                case "frame":
                    OnFramePacket(device, deviceId, sender, packet);
                    break;
            }
        }

        private void OnFramePacket(WiFiDevice device, string deviceId, IPEndPoint sender, JObject packet)
        {
            bool isNew = device == null;
            if (isNew)
            {
                // The product is read only from the first frame, so the class chosen then stays
                // for the device's life.
                device = CreateDevice(deviceId, sender, (string)packet["state"]["product"]);
            }

            // Read before the frame is applied so that a change can be detected; a new device
            // raises no EMF event on its first frame.
            bool hadBadEmfResidual = device.HasBadEmfResidualState;
            device.OnFramePacket(sender, packet);
            if (isNew)
            {
                _logger.Information("Wi-Fi device connected: {Device}", device.GetLogInfo());
                // The device is listed after its first state is applied, so list listeners see it
                // with state; InitializeDevice runs detached.
                ConnectedDevices.Add(device);
                _ = device.InitializeDevice();
            }
            else if (hadBadEmfResidual != device.HasBadEmfResidualState)
            {
                onDeviceEmfResidualStateChanged?.Invoke(this, device);
            }

            var sensors = (JArray)packet["state"]["sensors"] ?? new JArray();
            // Each "pose" entry becomes one float array, the (w, x, y, z) of WiFiDeviceFrame; a
            // missing "pose" gives no rotations.
            var rotations = ((JArray)packet["pose"] ?? new JArray()).Select(q => q.ToObject<float[]>()).ToArray();
            // Sensor types and rotations go out as two arrays built from separate JSON lists, with
            // the frame index from "frame".
            onFrameReceived?.Invoke(this, new WiFiDeviceFrame(device, (long)packet["frame"],
                sensors.Select(s => (byte)s["type"]).ToArray(), Smooth(device, rotations)));
        }

        private WiFiDevice CreateDevice(string deviceId, IPEndPoint sender, string product)
        {
            // If parsing fails, inputDevice keeps its default value before the product checks.
            Enum.TryParse(product, out InputDevices inputDevice);
            if (inputDevice.IsSmartsuitPro())
            {
                return new WiFiSmartsuitProDevice(deviceId, sender, MotionEngineListener);
            }

            return inputDevice.IsSmartglove()
                ? new WiFiSmartgloveDevice(deviceId, sender, MotionEngineListener)
                : new WiFiDevice(deviceId, sender, MotionEngineListener);
        }

        /// <summary>
        /// With hands smoothing on, each glove rotation is blended with the previous smoothed one (normalized lerp).
        /// </summary>
        private float[][] Smooth(IWiFiDevice device, float[][] rotations)
        {
            lock (_lock)
            {
                // Disabled smoothing and non-glove devices pass rotations through unchanged and
                // keep no history.
                if (!_handsSmoothingEnabled || !device.GetInputDevice(false).IsSmartglove())
                {
                    return rotations;
                }

                // The first frame, or a change in rotation count, restarts the history with the
                // raw rotations, because Blend pairs entries by index.
                if (!_smoothedRotations.TryGetValue(device.DeviceID, out float[][] previous) || previous.Length != rotations.Length)
                {
                    _smoothedRotations[device.DeviceID] = rotations;
                    return rotations;
                }

                // Each rotation is blended with the previous smoothed one at the same index, and
                // the result becomes the new history.
                float[][] smoothed = rotations.Select((q, i) => Blend(previous[i], q, HANDS_SMOOTHING_FACTOR)).ToArray();
                _smoothedRotations[device.DeviceID] = smoothed;
                return smoothed;
            }
        }

        private static float[] Blend(float[] from, float[] to, float t)
        {
            // The dot product's sign flips the target when both quaternions lie in opposite
            // hemispheres. q and -q are the same rotation, so the flip makes the blend take the
            // short way. Example: from (1,0,0,0) to (0,1,0,0) at t 0.5 gives dot 0, sign 1 and
            // blended (0.5,0.5,0,0). Its length is about 0.7071, so the result is about
            // (0.7071,0.7071,0,0).
            float dot = from.Zip(to, (a, b) => a * b).Sum();
            float sign = dot < 0 ? -1f : 1f;
            float[] blended = from.Select((a, i) => a * (1 - t) + to[i] * sign * t).ToArray();
            float length = (float)Math.Sqrt(blended.Sum(x => x * x));
            // A zero-length blend falls back to the raw target instead of dividing by zero.
            return length > 0 ? blended.Select(x => x / length).ToArray() : to;
        }

        private void RemoveDevices(Func<IWiFiDevice, bool> predicate)
        {
            // ToList takes a snapshot, so removing from ConnectedDevices does not disturb the
            // enumeration.
            foreach (IWiFiDevice device in ConnectedDevices.Where(predicate).ToList())
            {
                _logger.Information("Wi-Fi device disconnected: {Device}", device.GetLogInfo());
                ConnectedDevices.Remove(device);
                ((DeviceBase)device).MarkDisconnected();
                // Dropping the history means a device that reconnects starts smoothing fresh.
                lock (_lock)
                {
                    _smoothedRotations.Remove(device.DeviceID);
                }
            }
        }

        public void Dispose()
        {
            // The timer is disposed first so that no new tick starts removals. Stopping then
            // removes the remaining devices through the onRunningStateChanged handler.
            _timeoutTimer.Dispose();
            StopListening();
        }
    }
}
