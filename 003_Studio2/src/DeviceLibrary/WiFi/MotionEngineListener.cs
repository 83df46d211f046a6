/*
 * Owns one UDP socket bound to the endpoint given at construction. StartDeviceDriver binds the
 * socket and starts a background loop, which parses each datagram as UTF-8 JSON and raises
 * onPacketReceived. Send writes JSON packets out through the same socket. StopDeviceDriver cancels
 * the loop and disposes the socket, and both calls report the change through
 * onRunningStateChanged. A null socket means the driver is not running, and Send rejects that
 * state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Entities.Abstractions.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace DeviceLibrary.WiFi
{
    /// <summary>
    /// The device driver's UDP receiver: devices on Wi-Fi stream their packets to its address and port, and commands to
    /// them leave from the same socket.
    /// </summary>
    public class MotionEngineListener
    {
        private readonly ILogger _logger = Logger.GetLogger<MotionEngineListener>();
        private readonly IPEndPoint _endPoint;
        /// <summary>
        /// Null while stopped; IsDeviceDriverRunning and Send both test this field.
        /// </summary>
        private UdpClient _socket;
        private CancellationTokenSource _cancellation;

        public event EventHandler<bool> onRunningStateChanged;

        /// <summary>A packet arrived: the sender and the packet's JSON.</summary>
        public event Action<IPEndPoint, JObject> onPacketReceived;

        public bool IsDeviceDriverRunning => _socket != null;
        public IPEndPoint LocalEndPoint => (IPEndPoint)_socket?.Client.LocalEndPoint;

        public MotionEngineListener(IPEndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        public void StartDeviceDriver()
        {
            if (IsDeviceDriverRunning)
            {
                return;
            }

            // If binding throws, for example because the port is taken, _socket stays null and no
            // event fires.
            _socket = new UdpClient(_endPoint);
            _cancellation = new CancellationTokenSource();
            // The loop gets the socket and token as arguments, so a later restart that replaces
            // both fields does not change what an old loop uses.
            _ = Task.Run(() => ReceiveLoop(_socket, _cancellation.Token));
            _logger.Information("Device driver listening on {EndPoint}", _endPoint);
            onRunningStateChanged?.Invoke(this, true);
        }

        public void StopDeviceDriver()
        {
            if (!IsDeviceDriverRunning)
            {
                return;
            }

            _cancellation.Cancel();
            // Disposing also ends a pending ReceiveAsync, and the loop then leaves through the
            // cancellation or ObjectDisposedException catch.
            _socket.Dispose();
            _socket = null;
            _logger.Information("Device driver stopped");
            onRunningStateChanged?.Invoke(this, false);
        }

        public async Task Send(IPEndPoint target, JObject packet)
        {
            UdpClient socket = _socket ?? throw new InvalidOperationException("The device driver is not running");
            byte[] data = Encoding.UTF8.GetBytes(packet.ToString(Formatting.None));
            await socket.SendAsync(data, data.Length, target);
        }

        private async Task ReceiveLoop(UdpClient socket, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult received = await socket.ReceiveAsync(cancellationToken);
                    // Handlers run on the receive loop's thread. An exception they throw is caught
                    // below, logged, and the loop goes on receiving.
                    onPacketReceived?.Invoke(received.RemoteEndPoint, JObject.Parse(Encoding.UTF8.GetString(received.Buffer)));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (JsonException e)
                {
                    // The malformed datagram is dropped and receiving continues.
                    _logger.Warning("Ignored a malformed device packet: {Message}", e.Message);
                }
                catch (SocketException e)
                {
                    // Socket errors are logged at debug level only and do not end the loop.
                    _logger.Debug("Device socket: {Message}", e.Message);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to handle a device packet");
                }
            }
        }
    }
}
