/*
 * Hosts the Wi-Fi, USB and remote-API device managers on loopback for device tests, along with a
 * rack of simulated devices aimed at the Wi-Fi motion listener and the remote-API endpoint. The
 * constructor starts the listeners before it builds the rack, because the rack is given the
 * endpoints the managers expose once started. Dispose tears down the rack first and then each
 * manager. PlugUsb and ConnectWifi add a device to the rack, then poll the matching manager
 * through WaitFor until a device with that ID reports it has initialized. Static helpers start the
 * program's own device services on two distinct free UDP ports through a temporary settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using DeviceSimulators;
using Entities.Abstractions.Remote;
using Jalvorix.Configuration;
using Xunit;

namespace Studio2.Tests.Devices
{
    /// <summary>
    /// The device managers listening on free local ports, with a rack of simulated devices sending to them.
    /// </summary>
    public sealed class SimulatedDesk : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, so several desks can listen without fixed port
        /// clashes.
        /// </summary>
        public WiFiManager Wifi { get; } = new WiFiManager(new IPEndPoint(IPAddress.Loopback, 0));
        public USBManager Usb { get; } = new USBManager();
        public RemoteApiDeviceManager Remote { get; } = new RemoteApiDeviceManager(new IPEndPoint(IPAddress.Loopback, 0));
        public SimulatedDeviceRack Rack { get; }

        public SimulatedDesk()
        {
            Wifi.StartListening();
            Usb.StartListening().Wait();
            // Built after StartListening so the rack receives the endpoints the managers actually
            // listen on.
            Rack = new SimulatedDeviceRack(Wifi.MotionEngineListener.LocalEndPoint, Remote.LocalEndPoint);
        }

        public async Task<T> PlugUsb<T>(SimulatedDevice device) where T : IDevice
        {
            // The flag pair is the reverse of the one ConnectWifi passes.
            Rack.Add(device, true, false);
            // The cast throws InvalidCastException if the device that appears is not a T; WaitFor
            // throws TimeoutException if none appears.
            return (T)await WaitFor(() => Usb.ConnectedDevices.FirstOrDefault(d => d.DeviceID == device.DeviceId && d.HasInitialized));
        }

        public async Task<T> ConnectWifi<T>(SimulatedDevice device) where T : IDevice
        {
            Rack.Add(device, false, true);
            return (T)await WaitFor(() => Wifi.ConnectedDevices.FirstOrDefault(d => d.DeviceID == device.DeviceId && d.HasInitialized));
        }

        /// <summary>
        /// Polls probe up to 250 times with 20 ms between tries, about 5 s of waiting, and returns
        /// the first non-null value.
        /// </summary>
        public static async Task<T> WaitFor<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 250; i++)
            {
                T value = probe();
                if (value != null)
                {
                    return value;
                }

                await Task.Delay(20);
            }

            throw new TimeoutException("The simulated device did not show up");
        }

        /// <summary>
        /// Starts the program's device services with receiver and remote-API ports that are free, given by a settings file.
        /// </summary>
        public static async Task<(IPEndPoint receiver, IPEndPoint remoteApi)> StartDeviceServicesOnFreePorts()
        {
            int receiverPort = FreeUdpPort();
            int remotePort;
            // The first socket is already closed, so the system may hand out the same port again;
            // the loop retries until the two ports differ.
            do remotePort = FreeUdpPort(); while (remotePort == receiverPort);
            // The receiver port in the name keeps the file name apart from files written for other
            // port choices.
            string settingsFile = Path.Combine(Path.GetTempPath(), $"devices-settings-{receiverPort}.json");
            File.WriteAllText(settingsFile, $"{{ \"Devices\": {{ \"Receiver\": {{ \"Host\": \"127.0.0.1\", \"Port\": {receiverPort} }}, \"RemoteApi\": {{ \"Port\": {remotePort} }} }} }}");
            // The file is deleted as soon as it has been added, and the services start only after
            // the settings are in place.
            SettingsManager.AddFile(settingsFile, false);
            File.Delete(settingsFile);
            await StudioRuntimeUnity.StartDeviceServices();
            return (new IPEndPoint(IPAddress.Loopback, receiverPort), new IPEndPoint(IPAddress.Loopback, remotePort));
        }

        private static int FreeUdpPort()
        {
            // Binding to port 0 on loopback and reading back the bound port gives a port that was
            // free at that moment; disposing the client releases it.
            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        }

        public static async Task WaitUntil(Func<bool> condition)
        {
            // Maps the condition to a non-null object or null, so WaitFor's polling and timeout
            // apply to a bool.
            await WaitFor(() => condition() ? new object() : null);
        }

        public void Dispose()
        {
            Rack.Dispose();
            Usb.StopListening().Wait();
            Wifi.Dispose();
            Remote.Dispose();
        }
    }

    /// <summary>
    /// xUnit runs tests in this collection without running other test collections alongside them.
    /// </summary>
    [CollectionDefinition("Devices", DisableParallelization = true)]
    public class DevicesCollection
    {
    }
}
