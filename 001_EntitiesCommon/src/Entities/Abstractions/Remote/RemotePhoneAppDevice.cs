/*
 * Stands for one phone app on the network. Commands leave through the send delegate the manager
 * passes in, and the manager feeds each incoming message to OnMessage. That method refreshes the
 * endpoint, the last-seen time, the name and the pairing state, and then raises the event matching
 * the message type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Entities.Abstractions.Remote
{
    /// <summary>
    /// A Face Capture phone app found on the network, reached over UDP through its manager.
    /// </summary>
    public class RemotePhoneAppDevice : IJalvorixGenericDevice
    {
        /// <summary>
        /// Sends a JSON command to an endpoint on the device's behalf; the device keeps no
        /// connection of its own.
        /// </summary>
        private readonly Func<IPEndPoint, JObject, Task> _send;

        public event EventHandler<PairEventArgs> onDevicePairRequestReceived;
        public event EventHandler<PairEventArgs> onDevicePaired;
        public event EventHandler<PairEventArgs> onDevicePairRequestDenied;
        public event EventHandler<PairEventArgs> onDeviceUnpaired;
        /// <summary>A face frame from the paired app: blendshape weights by name.</summary>
        public event EventHandler<Dictionary<string, float>> onFaceFrameReceived;

        public string deviceId { get; }
        public string deviceName { get; private set; }
        public bool isPaired { get; private set; }
        public IPEndPoint EndPoint { get; private set; }
        public DateTime LastSeen { get; private set; }

        public RemotePhoneAppDevice(string deviceId, IPEndPoint endPoint, Func<IPEndPoint, JObject, Task> send)
        {
            this.deviceId = deviceId;
            EndPoint = endPoint;
            _send = send;
        }

        /// <summary>
        /// Sends the pair command with the credentials. The switch in OnMessage handles the paired
        /// and pairDenied messages the app may send back.
        /// </summary>
        public Task RequestPairing(string apiKey, string userId)
        {
            return _send(EndPoint, new JObject { ["command"] = "pair", ["apiKey"] = apiKey, ["userId"] = userId });
        }

        public Task UnPairDevice()
        {
            return _send(EndPoint, new JObject { ["command"] = "unpair" });
        }

        /// <summary>
        /// Takes a message from the app: its announcements and its answers to pairing.
        /// </summary>
        public void OnMessage(IPEndPoint sender, JObject message)
        {
            // Each message moves EndPoint to its sender, so later commands go to the app's latest
            // address.
            EndPoint = sender;
            LastSeen = DateTime.UtcNow;
            deviceName = (string)message["deviceName"];
            bool wasPaired = isPaired;
            // A message with no "paired" field keeps the current state; an announce without it
            // leaves a paired app paired.
            isPaired = (bool?)message["paired"] ?? isPaired;
            var args = new PairEventArgs(deviceName, isPaired);
            switch ((string)message["type"])
            {
                case "pairRequestReceived":
                    onDevicePairRequestReceived?.Invoke(this, args);
                    break;
                case "paired":
                    onDevicePaired?.Invoke(this, args);
                    break;
                case "pairDenied":
                    onDevicePairRequestDenied?.Invoke(this, args);
                    break;
                case "unpaired":
                    onDeviceUnpaired?.Invoke(this, args);
                    break;
                // The check uses the state just taken from this same message, so frames are
                // dropped unless the app is paired. A frame with no blendshapes is passed on as an
                // empty dictionary.
                case "frame" when isPaired:
                    onFaceFrameReceived?.Invoke(this, message["blendshapes"]?.ToObject<Dictionary<string, float>>() ?? new Dictionary<string, float>());
                    break;
                // An announcement that turns a paired device unpaired raises onDeviceUnpaired,
                // even though no unpaired message was received.
                case "announce" when wasPaired && !isPaired:
                    onDeviceUnpaired?.Invoke(this, args);
                    break;
            }
        }
    }
}
