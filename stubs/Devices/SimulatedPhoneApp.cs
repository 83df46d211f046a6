// Stand-in for the Jalvorix Face Capture phone app on the local network: it announces itself over UDP to the program's
// remote-API port (127.0.0.1 only), answers pairing requests (the user's accept/deny is a setting of the stand-in) and,
// while paired, streams face frames (blendshape weights) with its announcements.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceSimulators
{
    public class SimulatedPhoneApp : IDisposable
    {
        private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly IPEndPoint _studio;

        public string DeviceId { get; }
        public string DeviceName { get; }
        /// <summary>What the user answers in the app when Studio asks to pair.</summary>
        public bool AcceptPairing { get; set; } = true;
        public bool IsPaired { get; private set; }
        public string PairedUserId { get; private set; }

        public SimulatedPhoneApp(string deviceId, string deviceName, IPEndPoint studioRemoteApi, int announceIntervalMs = 200)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            _studio = studioRemoteApi;
            _ = Task.Run(() => AnnounceLoop(announceIntervalMs));
            _ = Task.Run(ReceiveLoop);
        }

        private async Task AnnounceLoop(int intervalMs)
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    await Send(new JObject { ["type"] = "announce" });
                    if (IsPaired)
                    {
                        double t = Environment.TickCount64 / 1000.0;
                        await Send(new JObject
                        {
                            ["type"] = "frame",
                            ["blendshapes"] = new JObject { ["jawOpen"] = (Math.Sin(t) + 1) / 2, ["eyeBlinkLeft"] = (Math.Cos(t) + 1) / 2 }
                        });
                    }

                    await Task.Delay(intervalMs, _cancellation.Token);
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
                    // Studio is not listening yet
                }
            }
        }

        private async Task ReceiveLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult received = await _socket.ReceiveAsync(_cancellation.Token);
                    JObject request = JObject.Parse(Encoding.UTF8.GetString(received.Buffer));
                    switch ((string)request["command"])
                    {
                        case "pair":
                            await Send(new JObject { ["type"] = "pairRequestReceived" });
                            bool accepted = AcceptPairing && !string.IsNullOrEmpty((string)request["apiKey"]);
                            IsPaired = accepted;
                            PairedUserId = accepted ? (string)request["userId"] : null;
                            await Send(new JObject { ["type"] = accepted ? "paired" : "pairDenied" });
                            break;
                        case "unpair":
                            IsPaired = false;
                            PairedUserId = null;
                            await Send(new JObject { ["type"] = "unpaired" });
                            break;
                    }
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
                    // a bad or undeliverable packet: the app ignores it
                }
            }
        }

        private async Task Send(JObject message)
        {
            message["deviceId"] = DeviceId;
            message["deviceName"] = DeviceName;
            message["paired"] = IsPaired;
            byte[] data = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await _socket.SendAsync(data, data.Length, _studio);
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _socket.Dispose();
        }
    }
}
