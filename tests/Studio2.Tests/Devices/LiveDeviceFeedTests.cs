/*
 * Wires a Wi-Fi manager and a remote API manager on loopback into a LiveDeviceFeed for a world. It
 * then streams a simulated glove-ready suit and a paired phone app and checks that each becomes
 * the right kind of live action. Unity frames run in bounded polling loops so the feed can create
 * the actions and deliver frames between checks.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DeviceLibrary.WiFi;
using DeviceSimulators;
using Entities.Abstractions.Remote;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Persistence;
using StudioRuntimes.Devices;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Devices
{
    [Collection("UnityPlayerLoop")]
    public class LiveDeviceFeedTests
    {
        [Fact]
        public async Task SuitGloveAndFaceFramesArriveAsLiveActionsInTheWorld()
        {
            var world = new World("Live");
            // Port 0 lets the system pick free ports; the rack is then pointed at the endpoints
            // that were actually bound.
            using var wifi = new WiFiManager(new IPEndPoint(IPAddress.Loopback, 0));
            using var remote = new RemoteApiDeviceManager(new IPEndPoint(IPAddress.Loopback, 0));
            using (var stray = new System.Net.Sockets.UdpClient())   // a packet whose deviceId is no string is skipped
                await stray.SendAsync(System.Text.Encoding.UTF8.GetBytes("{\"deviceId\":{}}"), remote.LocalEndPoint);
            wifi.StartListening();
            using var feed = new LiveDeviceFeed(wifi, remote, world);
            using var rack = new SimulatedDeviceRack(wifi.MotionEngineListener.LocalEndPoint, remote.LocalEndPoint);
            rack.Add(SimulatedDeviceRack.Create("smartsuit-gloveready", "SS20"), false, true);
            rack.AddPhone("IP20", "iPhone of Alice");
            IJalvorixGenericDevice app = await SimulatedDesk.WaitFor(() => remote.GetDevices().FirstOrDefault());
            await remote.PairDevice(app, "api-key", "user-1");

            int framesOnSuit = 0;
            // Polls up to 200 times at about 20 ms until the suit's action has counted three
            // frames that carry a Chest bone. The handler is attached when the action is first
            // seen, and the count starts at 1 if the action is already live.
            for (int i = 0; i < 200 && framesOnSuit < 3; i++)
            {
                await Task.Delay(20);
                UnityPlayerLoop.RunFrame(0.02f);
                BaseLiveAction suitAction = world.GetLiveActionByDeviceID("SS20");
                if (suitAction != null && framesOnSuit == 0)
                {
                    suitAction.onFrameReceived += (_, frame) => framesOnSuit += frame.bones.ContainsKey("Chest") ? 1 : 0;
                    framesOnSuit = suitAction.IsDataReceiverLive() ? 1 : 0;
                }
            }

            Assert.True(framesOnSuit >= 3);
            Assert.IsType<SmartsuitProLiveAction>(world.GetLiveActionByDeviceID("SS20"));
            Assert.True(((SmartgloveLiveAction)world.GetLiveActionByDeviceID("SS20R")).IsRight);
            // The suit and its two gloves give three actions whose IDs start with SS20, the right
            // glove being SS20R.
            Assert.Equal(3, world.animation.sceneLiveActions.Count(a => a.DeviceID.StartsWith("SS20")));
            // Then waits the same bounded way for the phone app's action to go live.
            for (int i = 0; i < 200 && world.GetLiveActionByDeviceID("IP20")?.IsDataReceiverLive() != true; i++)
            {
                await Task.Delay(20);
                UnityPlayerLoop.RunFrame(0.02f);
            }

            Assert.IsType<FaceCaptureLiveAction>(world.GetLiveActionByDeviceID("IP20"));
        }
    }
}
