// Stand-in for Jalvorix hardware: a Smartsuit Pro II (optionally glove-ready with its integrated Smartgloves),
// a Smartglove, a Coil Pro. It holds the state the device firmware keeps and answers the device command protocol
// (JSON requests {"command": name, ...} with JSON replies {"ok": bool, "error": text, "state": {...}}) that both
// the USB bus stand-in and the Wi-Fi stand-in carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DeviceSimulators
{
    public class SimulatedDevice
    {
        /// <summary>Firmware images start with these 4 bytes, then the version as a little-endian uint.</summary>
        public static readonly byte[] FirmwareMagic = Encoding.ASCII.GetBytes("JFW1");
        public const int MaxNameLength = 24;

        private readonly object _lock = new object();

        public string DeviceId;
        /// <summary>The exact product, as named by the program's InputDevices (e.g. Smartsuit_Pro_II, SmartgloveLight, CoilPro).</summary>
        public string Product;
        public string SerialNumber;
        public string CpuId;
        public string ProductionAssemblyNumber;
        public string CustomName = "";
        public bool SupportsCustomName = true;
        public bool IsRight;
        public bool IsGloveReady;
        public bool SupportsBoostMode;
        public bool BoostMode;
        public int ErrorCode;
        public uint HubFirmware;
        public bool EmfResidualBad;
        public int EmfResets;
        public bool OnUsb;
        public bool OnWifi;
        public SimulatedDevice GloveLeft;
        public SimulatedDevice GloveRight;
        public readonly List<SimulatedSensor> Sensors = new List<SimulatedSensor>();
        public readonly List<SimulatedNetwork> VisibleNetworks = new List<SimulatedNetwork>();
        public readonly List<string> Log = new List<string>();

        // Network configuration as stored on the device (IPv4 packed first octet in the lowest byte).
        public string Ssid = "";
        public string Psk = "";
        public uint ServerIp;
        public int ServerPort;
        public byte SecurityType;
        public byte RsiBand;
        public byte DhcpMode;
        public uint DeviceIp;
        public uint GatewayIp;

        public event EventHandler onNetworkSettingsWritten;

        public JObject HandleCommand(JObject request)
        {
            lock (_lock)
            {
                string command = (string)request["command"];
                Log.Add($"{DateTime.UtcNow:O} command {command}");
                try
                {
                    SimulatedDevice target = (string)request["target"] switch
                    {
                        "left" => GloveLeft ?? throw new InvalidOperationException("No left glove connected"),
                        "right" => GloveRight ?? throw new InvalidOperationException("No right glove connected"),
                        _ => this
                    };
                    JObject result = target.Execute(command, request);
                    result["ok"] = true;
                    result["state"] = Describe();
                    return result;
                }
                catch (Exception e)
                {
                    Log.Add($"{DateTime.UtcNow:O} command {command} failed: {e.Message}");
                    int code = e switch { NotSupportedException => 2, ArgumentException => 4, InvalidOperationException => 3, _ => 1 };
                    return new JObject { ["ok"] = false, ["code"] = code, ["error"] = e.Message, ["state"] = Describe() };
                }
            }
        }

        private JObject Execute(string command, JObject request)
        {
            var result = new JObject();
            switch (command)
            {
                case "info":
                    break;
                case "rename":
                    string name = (string)request["name"] ?? "";
                    if (!SupportsCustomName) throw new InvalidOperationException("This device does not support custom names");
                    if (name.Length > MaxNameLength) throw new ArgumentException($"Name longer than {MaxNameLength} characters");
                    CustomName = name;
                    break;
                case "boost":
                    if (!SupportsBoostMode) throw new InvalidOperationException("This device has no boost mode");
                    BoostMode = (bool)request["enabled"];
                    break;
                case "scan":
                    if (!OnUsb) throw new InvalidOperationException("Wi-Fi scan is only available over USB");
                    result["networks"] = new JArray(VisibleNetworks.Select(n => new JObject
                    {
                        ["ssid"] = n.Ssid, ["security_type"] = n.SecurityType, ["rsi_band"] = n.Band, ["rssi"] = n.Rssi
                    }));
                    break;
                case "write_network":
                    if (!OnUsb) throw new InvalidOperationException("Network settings can only be written over USB");
                    Ssid = (string)request["ssid"];
                    Psk = (string)request["psk"];
                    ServerIp = (uint)request["server_ip"];
                    ServerPort = (int)request["server_port"];
                    SecurityType = (byte)request["security_type"];
                    RsiBand = (byte)request["rsi_band"];
                    DhcpMode = (byte)request["dhcp_mode"];
                    DeviceIp = (uint)request["device_ip"];
                    GatewayIp = (uint)request["network_ip_id"];
                    onNetworkSettingsWritten?.Invoke(this, EventArgs.Empty);
                    break;
                case "update_firmware":
                    if (!OnUsb) throw new InvalidOperationException("Firmware can only be updated over USB");
                    uint version = ReadFirmwareImage(Convert.FromBase64String((string)request["image"]));
                    if ((string)request["kind"] == "sensor")
                    {
                        if (Sensors.Count == 0) throw new InvalidOperationException("This device has no sensors");
                        foreach (SimulatedSensor sensor in Sensors)
                        {
                            sensor.Firmware = version;
                            sensor.InBootloader = false;
                        }
                    }
                    else
                    {
                        HubFirmware = version;
                    }

                    ErrorCode = 0;
                    break;
                case "sensors_to_boot":
                    if (Sensors.Count == 0) throw new InvalidOperationException("This device has no sensors");
                    Sensors.ForEach(s => s.InBootloader = true);
                    break;
                case "emf_reset":
                    EmfResets++;
                    EmfResidualBad = false;
                    break;
                case "write_log":
                    result["log"] = string.Join("\n", Log);
                    break;
                default:
                    throw new NotSupportedException($"Unknown command '{command}'");
            }

            return result;
        }

        private static uint ReadFirmwareImage(byte[] image)
        {
            if (image.Length < 8 || !image.Take(4).SequenceEqual(FirmwareMagic))
            {
                throw new ArgumentException("Invalid firmware image");
            }

            return BitConverter.ToUInt32(image, 4);
        }

        /// <summary>
        /// The device's state as it reports it: identity, firmware, sensors, network settings, mode and error.
        /// </summary>
        public JObject Describe()
        {
            lock (_lock)
            {
                var state = new JObject
                {
                    ["deviceId"] = DeviceId,
                    ["product"] = Product,
                    ["serial"] = SerialNumber,
                    ["cpuId"] = CpuId,
                    ["assembly"] = ProductionAssemblyNumber,
                    ["name"] = CustomName,
                    ["supportsName"] = SupportsCustomName,
                    ["isRight"] = IsRight,
                    ["gloveReady"] = IsGloveReady,
                    ["supportsBoost"] = SupportsBoostMode,
                    ["boost"] = BoostMode,
                    ["error"] = ErrorCode,
                    ["hubFirmware"] = HubFirmware,
                    ["emfResidualBad"] = EmfResidualBad,
                    ["sensors"] = new JArray(Sensors.Select(s => new JObject
                    {
                        ["type"] = s.Type, ["id"] = s.Id, ["firmware"] = s.Firmware, ["status"] = s.Status,
                        ["bootloader"] = s.InBootloader, ["calibrated"] = s.HasCalibrationValues, ["emf"] = s.HasEmf,
                        ["magnetometer"] = s.HasMagnetometer, ["magDisabled"] = s.MagnetometerDisabled,
                        ["emfSaturated"] = s.EmfSaturated, ["gyroSaturated"] = s.GyroscopeSaturated,
                        ["accSaturated"] = s.AccelerometerSaturated
                    })),
                    ["network"] = new JObject
                    {
                        ["ssid"] = Ssid, ["psk"] = Psk, ["server_ip"] = ServerIp, ["server_port"] = ServerPort,
                        ["security_type"] = SecurityType, ["rsi_band"] = RsiBand, ["dhcp_mode"] = DhcpMode,
                        ["device_ip"] = DeviceIp, ["network_ip_id"] = GatewayIp
                    }
                };
                if (GloveLeft != null) state["gloveLeft"] = GloveLeft.Describe();
                if (GloveRight != null) state["gloveRight"] = GloveRight.Describe();
                return state;
            }
        }
    }
}
