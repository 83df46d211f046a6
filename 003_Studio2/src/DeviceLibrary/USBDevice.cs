/*
 * Runs device commands over a USB port as JSON text. Each request is serialized, passed to the
 * port's Transfer on a worker thread, and the reply is parsed; a failed reply becomes a
 * USBCommandException. Scanning, network writing, firmware updates, boot switching and log saving
 * each build a command object, send it through Execute, and read fields of the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using DeviceSimulators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceLibrary
{
    /// <summary>
    /// A device connected over USB: commands go over its USB port's command channel.
    /// </summary>
    public class USBDevice : DeviceBase, IUSBDevice
    {
        private readonly UsbPort _port;
        /// <summary>
        /// Lets one command use the port at a time, so requests and replies from concurrent callers
        /// cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim _commandLock = new SemaphoreSlim(1, 1);

        public string PortId => _port.PortId;
        /// <summary>
        /// Only the Suit, Smartgloves and CoilPro families can have their network set.
        /// </summary>
        public bool CanConfigureNetwork => GetInputDevice(false) is InputDevices.Suit or InputDevices.Smartgloves or InputDevices.CoilPro;
        /// <summary>
        /// Reads the network entry of the device state, or returns empty settings with zero
        /// addresses when there is none.
        /// </summary>
        public NetworkConfiguration NetworkConfiguration => State["network"]?.ToObject<NetworkConfiguration>() ?? new NetworkConfiguration();
        public List<WifiScanData> ScannedWifiNetworks { get; private set; } = new List<WifiScanData>();

        public USBDevice(string deviceId, UsbPort port)
            : base(deviceId)
        {
            _port = port;
        }

        public override ConnectionType GetConnectionType() => ConnectionType.USB;

        protected internal override async Task<JObject> SendCommand(JObject request, CancellationToken cancellationToken)
        {
            // A cancelled wait throws before the try block, so finally never releases a lock it
            // does not hold.
            await _commandLock.WaitAsync(cancellationToken);
            try
            {
                // The token only stops the task from starting; it does not stop a transfer already
                // under way.
                string replyText = await Task.Run(() => _port.Transfer(request.ToString(Formatting.None)), cancellationToken);
                JObject reply = JObject.Parse(replyText);
                if (!(bool)reply["ok"])
                {
                    // A missing code falls back to USBErrorCodes.FAILED, and the command name
                    // picks the error category.
                    throw new USBCommandException((int?)reply["code"] ?? USBErrorCodes.FAILED, GetErrorCodeType((string)request["command"]),
                        $"{request["command"]} failed on {DeviceID}: {reply["error"]}");
                }

                return reply;
            }
            finally
            {
                _commandLock.Release();
            }
        }

        private static USBErrorCodeType GetErrorCodeType(string command)
        {
            // For example, "scan" maps to Network, "update_firmware" to Firmware, and "write_log"
            // to Command.
            return command switch
            {
                "update_firmware" or "sensors_to_boot" => USBErrorCodeType.Firmware,
                "scan" or "write_network" => USBErrorCodeType.Network,
                _ => USBErrorCodeType.Command
            };
        }

        public async Task ScanForWifiNetworks(CancellationToken cancellationToken)
        {
            JObject reply = await Execute(new JObject { ["command"] = "scan" }, cancellationToken);
            // The list is replaced in one assignment, so a failed scan keeps the earlier list.
            ScannedWifiNetworks = ((JArray)reply["networks"])
                .Select(n => new WifiScanData((string)n["ssid"], (SecurityType)(byte)n["security_type"], (RsiBand)(byte)n["rsi_band"], (int)n["rssi"]))
                .OrderByDescending(n => n.GetRssi())
                .ToList();
            RaiseStatusUpdate();
        }

        public async Task WriteDeviceNetworkData(NetworkSettingsInput settings, CancellationToken cancellationToken)
        {
            // Validation runs first, so bad settings throw before anything reaches the device. The
            // request is the configuration's fields plus the command name.
            settings.Validate();
            JObject request = JObject.FromObject(settings.ToNetworkConfiguration());
            request["command"] = "write_network";
            await Execute(request, cancellationToken);
        }

        public Task UpdateHubFirmware(string firmwareFolderPath, CancellationToken cancellationToken)
        {
            return UpdateFirmware(firmwareFolderPath, FirmwareKind.Hub, cancellationToken);
        }

        public Task UpdateSensorFirmware(string firmwareFolderPath, CancellationToken cancellationToken)
        {
            return UpdateFirmware(firmwareFolderPath, FirmwareKind.Sensor, cancellationToken);
        }

        private async Task UpdateFirmware(string firmwareFolderPath, FirmwareKind kind, CancellationToken cancellationToken)
        {
            if (kind == FirmwareKind.Sensor && !HasSensors)
            {
                throw new InvalidOperationException($"{GetLogInfo()} has no sensors");
            }

            // The image is found and read before the flag is set, so a missing or unreadable file
            // leaves IsUpdatingFirmware false.
            DeviceLibraryHelper.GetLatestFirmwareFile(firmwareFolderPath, GetInputDevice(false), kind, out string filePath);
            byte[] image = await File.ReadAllBytesAsync(filePath, cancellationToken);
            IsUpdatingFirmware = true;
            RaiseStatusUpdate();
            try
            {
                await Execute(new JObject
                {
                    ["command"] = "update_firmware",
                    ["kind"] = kind == FirmwareKind.Hub ? "hub" : "sensor",
                    ["image"] = Convert.ToBase64String(image)
                }, cancellationToken);
            }
            finally
            {
                // Clears the flag and announces it whether the update succeeds, fails or is
                // cancelled.
                IsUpdatingFirmware = false;
                RaiseStatusUpdate();
            }
        }

        public async Task SetSensorsToBoot()
        {
            // Cannot be cancelled, because it passes CancellationToken.None.
            await Execute(new JObject { ["command"] = "sensors_to_boot" }, CancellationToken.None);
        }

        public async Task WriteDeviceLog(string path, CancellationToken cancellationToken)
        {
            JObject reply = await Execute(new JObject { ["command"] = "write_log" }, cancellationToken);
            // Creates the target folder first. The file holds GetLogInfo's line followed by the
            // device's log text.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            await File.WriteAllTextAsync(path, $"{GetLogInfo()}\n{reply["log"]}\n", cancellationToken);
        }
    }
}
