/*
 * Represents one Wi-Fi device. Its state is refreshed from each frame packet that the manager
 * hands to OnFramePacket, which also records the sender endpoint and arrival time. Commands leave
 * through the shared MotionEngineListener. SendCommand tags each request with a fresh id and parks
 * a TaskCompletionSource under that id, and OnReplyPacket completes it when a reply with the same
 * id arrives. A command fails unless its reply arrives within COMMAND_TIMEOUT_MS and reports "ok"
 * true.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Interfaces;
using Newtonsoft.Json.Linq;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// A device streaming over Wi-Fi: its state comes with every frame, its commands go back over UDP.
    /// </summary>
    public class WiFiDevice : DeviceBase, IWiFiDevice
    {
        /// <summary>The device service protocol version this library speaks; devices sending another cannot show diagnostics.</summary>
        public const int DEVICE_SERVICE_PROTOCOL = 1;
        /// <summary>
        /// How long a command waits for its reply, counted from after the request is sent.
        /// </summary>
        private const int COMMAND_TIMEOUT_MS = 5000;

        private readonly MotionEngineListener _listener;
        /// <summary>
        /// Commands awaiting replies, keyed by the id written into each request; an entry is
        /// removed on reply and in SendCommand's finally.
        /// </summary>
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JObject>> _pendingCommands = new ConcurrentDictionary<long, TaskCompletionSource<JObject>>();
        private long _nextCommandId;

        public IPEndPoint EndPoint { get; private set; }
        public IPAddress IPAddress => EndPoint.Address;
        public DateTime LastPacketTime { get; private set; }
        public SensorWifiData SensorWifiData { get; } = new SensorWifiData();
        /// <summary>
        /// The reported state is an error when it has no "product" or GetInputDevice resolves to
        /// Unknown.
        /// </summary>
        public bool HasDefinitionFrameError => State["product"] == null || GetInputDevice(false) == InputDevices.Unknown;
        public bool HasBadEmfResidualState => Read<bool>("emfResidualBad");
        public int ProtocolVersion { get; private set; } = DEVICE_SERVICE_PROTOCOL;

        public WiFiDevice(string deviceId, IPEndPoint endPoint, MotionEngineListener listener)
            : base(deviceId)
        {
            EndPoint = endPoint;
            _listener = listener;
        }

        public override ConnectionType GetConnectionType() => ConnectionType.WiFi;

        public bool IsDeviceServiceCompatible() => ProtocolVersion == DEVICE_SERVICE_PROTOCOL;

        /// <summary>
        /// Takes a frame packet: the device's state and its sensors' live state.
        /// </summary>
        public void OnFramePacket(IPEndPoint sender, JObject packet)
        {
            // The endpoint follows the latest sender, so commands go wherever the device last sent
            // from.
            EndPoint = sender;
            MarkPacketReceived();
            // A packet without "protocol" counts as the current version, so
            // IsDeviceServiceCompatible stays true.
            ProtocolVersion = (int?)packet["protocol"] ?? DEVICE_SERVICE_PROTOCOL;
            var state = (JObject)packet["state"];
            // A state without a "sensors" array yields an empty sensor list rather than keeping
            // the old one.
            SensorWifiData.Read(state["sensors"] as JArray);
            ApplyState(state);
        }

        public void MarkPacketReceived()
        {
            LastPacketTime = DateTime.UtcNow;
        }

        public void OnReplyPacket(JObject packet)
        {
            // A reply whose id is unknown or already removed is dropped, for example one that
            // arrives after its command timed out.
            if (_pendingCommands.TryRemove((long)packet["id"], out TaskCompletionSource<JObject> pending))
            {
                pending.TrySetResult(packet);
            }
        }

        protected internal override async Task<JObject> SendCommand(JObject request, CancellationToken cancellationToken)
        {
            // Interlocked keeps ids unique when commands are sent concurrently; the first id is 1.
            long id = Interlocked.Increment(ref _nextCommandId);
            // RunContinuationsAsynchronously keeps SendCommand's continuation off the receive-loop
            // thread that calls TrySetResult.
            var pending = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The entry is registered before sending, so a fast reply cannot arrive before there
            // is something to complete.
            _pendingCommands[id] = pending;
            request["id"] = id;
            try
            {
                await _listener.Send(EndPoint, request);
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(COMMAND_TIMEOUT_MS);
                // The timeout or the caller's cancellation cancels the pending task, which
                // surfaces as TaskCanceledException at the await.
                using (timeout.Token.Register(() => pending.TrySetCanceled()))
                {
                    JObject reply = await pending.Task;
                    // A reply with "ok" false becomes an InvalidOperationException carrying the
                    // command name and the device's "error" text.
                    if (!(bool)reply["ok"])
                    {
                        throw new InvalidOperationException($"{request["command"]} failed on {DeviceID}: {reply["error"]}");
                    }

                    return reply;
                }
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // Only cancellation the caller did not request, meaning the timeout, is turned
                // into TimeoutException; the caller's own cancellation propagates unchanged.
                throw new TimeoutException($"{DeviceID} did not answer {request["command"]} within {COMMAND_TIMEOUT_MS} ms");
            }
            finally
            {
                // The entry is removed on every exit path, so a late reply finds nothing to
                // complete.
                _pendingCommands.TryRemove(id, out _);
            }
        }
    }
}
