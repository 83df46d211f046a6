/*
 * Tracks the phone apps on the network through one UDP socket bound to the given endpoint. A
 * background receive loop decodes each datagram as UTF-8 JSON and hands it to OnMessage, which
 * makes one device per new deviceId and raises onDeviceConnected. A timer firing every quarter of
 * DEVICE_TIMEOUT_MS drops devices whose LastSeen is older than the timeout and raises
 * onDeviceDisconnected. The device list is shared by the loop, the timer and callers, so it is
 * only read or changed under _lock, and events are raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Entities.Abstractions.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace Entities.Abstractions.Remote
{
    /// <summary>
    /// Listens on the remote-API port for the phone apps announcing themselves; an app is connected while it announces
    /// and disconnected when it goes quiet. Pairing needs the Command API key and the signed-in user.
    /// </summary>
    public class RemoteApiDeviceManager : IRemoteApiDeviceManager, IDisposable
    {
        public const int DEVICE_TIMEOUT_MS = 3000;

        private readonly ILogger _logger = Logger.GetLogger<RemoteApiDeviceManager>();
        private readonly object _lock = new object();
        private readonly List<RemotePhoneAppDevice> _devices = new List<RemotePhoneAppDevice>();
        private readonly UdpClient _socket;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Timer _timeoutTimer;

        public event EventHandler<DeviceConnectionUpdateArgs> onDeviceConnected;
        public event EventHandler<DeviceConnectionUpdateArgs> onDeviceDisconnected;

        public IPEndPoint LocalEndPoint => (IPEndPoint)_socket.Client.LocalEndPoint;

        public RemoteApiDeviceManager(IPEndPoint endPoint)
        {
            _socket = new UdpClient(endPoint);
            _ = Task.Run(ReceiveLoop);
            // Period and first delay are 3000 / 4 = 750 ms, so a device that stops sending is
            // dropped between about 3000 and 3750 ms after its last packet.
            _timeoutTimer = new Timer(_ => RemoveSilentDevices(), null, DEVICE_TIMEOUT_MS / 4, DEVICE_TIMEOUT_MS / 4);
        }

        public bool HasDetectedDevices()
        {
            lock (_lock)
            {
                return _devices.Count > 0;
            }
        }

        public IEnumerable<IJalvorixGenericDevice> GetDevices()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate while the receive loop or timer changes
                // the list.
                return _devices.ToList();
            }
        }

        public async Task PairDevice(IJalvorixGenericDevice device, string apiKey, string userId)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                throw new ArgumentException("Pairing needs a Command API key", nameof(apiKey));
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Pairing needs a signed-in user", nameof(userId));
            }

            // Checked against a fresh snapshot: a device that has already timed out is rejected,
            // as is any device type other than RemotePhoneAppDevice.
            if (device is not RemotePhoneAppDevice phone || !GetDevices().Contains(device))
            {
                throw new InvalidOperationException($"{device?.deviceName} is not connected");
            }

            await phone.RequestPairing(apiKey, userId);
        }

        private async Task Send(IPEndPoint target, JObject message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await _socket.SendAsync(data, data.Length, target);
        }

        private async Task ReceiveLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    // Passing the token lets Dispose end a receive that is waiting for a packet.
                    UdpReceiveResult received = await _socket.ReceiveAsync(_cancellation.Token);
                    OnMessage(received.RemoteEndPoint, JObject.Parse(Encoding.UTF8.GetString(received.Buffer)));
                }
                catch (OperationCanceledException)
                {
                    // Cancellation or a disposed socket ends the loop without logging.
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Any other failure, such as a packet that is not valid JSON, is logged and
                    // skipped, and listening goes on.
                    _logger.Debug("Ignored a remote app packet: {Message}", e.Message);
                }
            }
        }

        private void OnMessage(IPEndPoint sender, JObject message)
        {
            string deviceId = (string)message["deviceId"];
            // Packets without a deviceId cannot be matched to a device and are dropped.
            if (string.IsNullOrEmpty(deviceId))
            {
                return;
            }

            RemotePhoneAppDevice device;
            bool isNew;
            lock (_lock)
            {
                device = _devices.Find(x => x.deviceId == deviceId);
                isNew = device == null;
                if (isNew)
                {
                    // The device gets the sender's endpoint and this manager's Send, so its
                    // replies go out through the same socket.
                    device = new RemotePhoneAppDevice(deviceId, sender, Send);
                    _devices.Add(device);
                }
            }

            // Runs outside the lock, for new and known devices alike; onDeviceConnected is raised
            // only afterwards, once the first message has been handled.
            device.OnMessage(sender, message);
            if (isNew)
            {
                _logger.Information("Remote app connected: {Device}", device.deviceName);
                onDeviceConnected?.Invoke(this, new DeviceConnectionUpdateArgs(device, device.isPaired));
            }
        }

        private void RemoveSilentDevices()
        {
            List<RemotePhoneAppDevice> removed;
            lock (_lock)
            {
                // Example: a device last seen 3100 ms ago is past the 3000 ms timeout and is
                // removed.
                removed = _devices.Where(x => (DateTime.UtcNow - x.LastSeen).TotalMilliseconds > DEVICE_TIMEOUT_MS).ToList();
                _devices.RemoveAll(removed.Contains);
            }

            foreach (RemotePhoneAppDevice device in removed)
            {
                _logger.Information("Remote app disconnected: {Device}", device.deviceName);
                onDeviceDisconnected?.Invoke(this, new DeviceConnectionUpdateArgs(device, device.isPaired));
            }
        }

        public void Dispose()
        {
            // The timer is stopped before the socket is closed, so no removal pass runs during
            // shutdown; Cancel comes before Dispose so the loop can exit on cancellation.
            _timeoutTimer.Dispose();
            _cancellation.Cancel();
            _socket.Dispose();
        }
    }
}
