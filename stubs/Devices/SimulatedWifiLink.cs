// Stand-in for the Wi-Fi radio of a Jalvorix device: it streams the device's frames over UDP to the receiver address and
// port stored in the device's network settings, and answers commands sent back to its socket (127.0.0.1 only).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceSimulators
{
    public class SimulatedWifiLink : IDisposable
    {
        private readonly SimulatedDevice _device;
        private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly int _frameIntervalMs;
        private long _frame;

        public IPEndPoint LocalEndPoint => (IPEndPoint)_socket.Client.LocalEndPoint;

        public SimulatedWifiLink(SimulatedDevice device, int frameIntervalMs = 20)
        {
            _device = device;
            _frameIntervalMs = frameIntervalMs;
            device.OnWifi = true;
            _ = Task.Run(SendLoop);
            _ = Task.Run(ReceiveLoop);
        }

        private async Task SendLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    if (_device.ServerPort > 0)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(BuildFrame().ToString(Formatting.None));
                        var receiver = new IPEndPoint(new IPAddress(BitConverter.GetBytes(_device.ServerIp)), _device.ServerPort);
                        await _socket.SendAsync(data, data.Length, receiver);
                    }

                    await Task.Delay(_frameIntervalMs, _cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // the receiver is not listening yet: the device keeps streaming
                }
            }
        }

        private JObject BuildFrame()
        {
            long frame = Interlocked.Increment(ref _frame);
            double angle = frame * 0.05;
            return new JObject
            {
                ["type"] = "frame",
                ["frame"] = frame,
                ["state"] = _device.Describe(),
                ["pose"] = new JArray(_device.Sensors.Select(s => new JArray(
                    Math.Cos(angle / 2), Math.Sin(angle / 2) * 0.1 * (s.Type % 3), Math.Sin(angle / 2) * 0.1, 0.0)))
            };
        }

        private async Task ReceiveLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult received = await _socket.ReceiveAsync(_cancellation.Token);
                    JObject request = JObject.Parse(Encoding.UTF8.GetString(received.Buffer));
                    JObject reply = _device.HandleCommand(request);
                    reply["type"] = "reply";
                    reply["id"] = request["id"];
                    byte[] data = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                    await _socket.SendAsync(data, data.Length, received.RemoteEndPoint);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception e) when (e is SocketException || e is JsonException)
                {
                    // a bad or undeliverable packet: the device ignores it
                }
            }
        }

        public void Dispose()
        {
            _device.OnWifi = false;
            _cancellation.Cancel();
            _socket.Dispose();
        }
    }
}
