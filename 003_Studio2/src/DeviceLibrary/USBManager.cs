/*
 * Keeps ConnectedDevices in step with the USB bus. StartListening subscribes to UsbBus change
 * notifications and runs a first Enumerate. Each later notification starts another Enumerate
 * without awaiting it. Enumerate passes run one at a time under a semaphore: each drops devices
 * whose port is gone, then reads a new port's "info" reply to build and initialize a device of the
 * matching product class. StopListening unsubscribes and then waits for a running pass to end.
 * Read and initialization failures are reported through onDeviceError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceSimulators;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace DeviceLibrary
{
    /// <summary>
    /// The devices connected over USB: while listening it enumerates the USB bus, adds and initializes new devices and
    /// removes unplugged ones. Not listening leaves the connected devices as they are (e.g. during a firmware update).
    /// </summary>
    public class USBManager : IDeviceManager
    {
        private readonly ILogger _logger = Logger.GetLogger<USBManager>();
        /// <summary>
        /// A single-slot semaphore serializes Enumerate passes, because a bus change can fire while
        /// an earlier pass is still awaiting AddDevice.
        /// </summary>
        private readonly SemaphoreSlim _enumerateLock = new SemaphoreSlim(1, 1);
        private bool _isListening;

        public EventList<IUSBDevice> ConnectedDevices { get; } = new EventList<IUSBDevice>();

        public event EventHandler<string> onDeviceError;

        public IEnumerable<IDevice> GetDevices() => ConnectedDevices;

        public async Task StartListening()
        {
            if (_isListening)
            {
                return;
            }

            _isListening = true;
            UsbBus.onChanged += UsbBus_onChanged;
            await Enumerate();
        }

        public async Task StopListening()
        {
            if (!_isListening)
            {
                return;
            }

            _isListening = false;
            UsbBus.onChanged -= UsbBus_onChanged;
            // Taking and at once releasing the lock waits out a pass in progress; passes queued
            // behind it find _isListening false and return.
            await _enumerateLock.WaitAsync();
            _enumerateLock.Release();
        }

        private void UsbBus_onChanged(object sender, EventArgs e)
        {
            // The event handler cannot await, so the pass runs detached; the semaphore still
            // orders it with the others.
            _ = Enumerate();
        }

        private async Task Enumerate()
        {
            await _enumerateLock.WaitAsync();
            try
            {
                // Checked again under the lock, because StopListening may have run while this pass
                // waited.
                if (!_isListening)
                {
                    return;
                }

                var ports = UsbBus.Enumerate();
                // ToList takes a snapshot before removing from the same list. Matching is by
                // PortId alone, and the cast relies on every entry having come from AddDevice.
                foreach (USBDevice device in ConnectedDevices.Cast<USBDevice>().Where(d => ports.All(p => p.PortId != d.PortId)).ToList())
                {
                    _logger.Information("USB device disconnected: {Device}", device.GetLogInfo());
                    ConnectedDevices.Remove(device);
                    device.MarkDisconnected();
                }

                // Ports are added one after another, each awaited, so a slow device delays the
                // rest of the pass. The lazy Where checks ConnectedDevices again for each port.
                foreach (UsbPort port in ports.Where(p => !ConnectedDevices.Exists(d => ((USBDevice)d).PortId == p.PortId)))
                {
                    await AddDevice(port);
                }
            }
            finally
            {
                _enumerateLock.Release();
            }
        }

        private async Task AddDevice(UsbPort port)
        {
            try
            {
                // Transfer is synchronous, so it runs on the thread pool. A reply that is not JSON
                // or has no "state" throws and lands in the catch below.
                JObject info = JObject.Parse(await Task.Run(() => port.Transfer(new JObject { ["command"] = "info" }.ToString(Formatting.None))));
                var state = (JObject)info["state"];
                string deviceId = (string)state["deviceId"];
                // If the product string does not parse, product is left at default(InputDevices)
                // before the product checks.
                Enum.TryParse((string)state["product"], out InputDevices product);
                USBDevice device = product.IsSmartsuitPro() ? new USBSmartsuitProDevice(deviceId, port)
                    : product.IsSmartglove() ? new USBSmartgloveDevice(deviceId, port)
                    : new USBDevice(deviceId, port);

                device.ApplyState(state);
                _logger.Information("USB device connected: {Device}", device.GetLogInfo());
                // The device is listed before it is initialized, so it stays listed even if
                // InitializeDevice fails; that failure is only reported through onDeviceError.
                ConnectedDevices.Add(device);
                await device.InitializeDevice();
                if (!device.InitializedSuccessfully)
                {
                    onDeviceError?.Invoke(this, $"{device.GetLogInfo()} could not be initialized");
                }
            }
            catch (Exception e)
            {
                // The port id identifies the device here, because no device id could be read.
                _logger.Error(e, "Failed to connect the USB device on {Port}", port.PortId);
                onDeviceError?.Invoke(this, $"The USB device on {port.PortId} could not be read: {e.Message}");
            }
        }
    }
}
