// Stand-in for the Jalvorix hardware on the desk: creates simulated Smartsuit Pro II, Smartgloves, Coil Pro and Face
// Capture phone apps from a specification (a setting, or a test's own call), plugs them into the USB bus stand-in
// and/or starts their Wi-Fi links towards the receiver address and port given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DeviceSimulators
{
    public class SimulatedDeviceRack : IDisposable
    {
        private readonly IPEndPoint _receiver;
        private readonly IPEndPoint _remoteApi;
        private readonly Dictionary<SimulatedDevice, SimulatedWifiLink> _wifiLinks = new Dictionary<SimulatedDevice, SimulatedWifiLink>();
        private readonly List<SimulatedPhoneApp> _phones = new List<SimulatedPhoneApp>();

        public List<SimulatedDevice> Devices { get; } = new List<SimulatedDevice>();
        public IReadOnlyList<SimulatedPhoneApp> Phones => _phones;

        public SimulatedDeviceRack(IPEndPoint receiver, IPEndPoint remoteApi)
        {
            _receiver = receiver;
            _remoteApi = remoteApi;
        }

        /// <summary>
        /// Builds the rack from a specification such as "smartsuit:SS0001@wifi+usb; glove-left:SGL01@wifi; coil:CP01@usb;
        /// phone:IP01". Kinds: smartsuit, smartsuit-gloveready, glove-left, glove-right, coil, phone.
        /// </summary>
        public static SimulatedDeviceRack FromSpecification(string specification, IPEndPoint receiver, IPEndPoint remoteApi)
        {
            var rack = new SimulatedDeviceRack(receiver, remoteApi);
            foreach (string entry in (specification ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kindAndRest = entry.Trim().Split(':');
                string[] idAndLinks = kindAndRest.Length > 1 ? kindAndRest[1].Split('@') : new[] { "" };
                string links = idAndLinks.Length > 1 ? idAndLinks[1] : "wifi";
                if (kindAndRest[0] == "phone")
                {
                    rack.AddPhone(idAndLinks[0], $"iPhone {idAndLinks[0]}");
                    continue;
                }

                rack.Add(Create(kindAndRest[0], idAndLinks[0]), links.Contains("usb"), links.Contains("wifi"));
            }

            return rack;
        }

        public static SimulatedDevice Create(string kind, string deviceId)
        {
            switch (kind)
            {
                case "smartsuit":
                case "smartsuit-gloveready":
                    bool gloveReady = kind == "smartsuit-gloveready";
                    var suit = new SimulatedDevice
                    {
                        DeviceId = deviceId, Product = gloveReady ? "SmartsuitProGloveReady" : "Smartsuit_Pro_II",
                        SerialNumber = "SN-" + deviceId, CpuId = "CPU-" + deviceId, ProductionAssemblyNumber = "SSP2-R2",
                        SupportsBoostMode = true, IsGloveReady = gloveReady, HubFirmware = Version(2, 1, 0)
                    };
                    AddSensors(suit, 19, Version(2, 1, 0), false);
                    if (gloveReady)
                    {
                        suit.GloveLeft = Create("glove-left", deviceId + "L");
                        suit.GloveRight = Create("glove-right", deviceId + "R");
                    }

                    return suit;
                case "glove-left":
                case "glove-right":
                    var glove = new SimulatedDevice
                    {
                        DeviceId = deviceId, Product = "SmartgloveLight", IsRight = kind == "glove-right",
                        SerialNumber = "SN-" + deviceId, CpuId = "CPU-" + deviceId, ProductionAssemblyNumber = "SG-R3",
                        HubFirmware = Version(1, 4, 0)
                    };
                    AddSensors(glove, 7, Version(1, 4, 0), true);
                    return glove;
                case "coil":
                    return new SimulatedDevice
                    {
                        DeviceId = deviceId, Product = "CoilPro", SerialNumber = "SN-" + deviceId, CpuId = "CPU-" + deviceId,
                        ProductionAssemblyNumber = "CP-R1", HubFirmware = Version(1, 0, 0)
                    };
                default:
                    throw new ArgumentException($"Unknown simulated device kind '{kind}'", nameof(kind));
            }
        }

        public static uint Version(int major, int minor, int patch) => ((uint)major << 24) | ((uint)minor << 16) | (uint)patch;

        private static void AddSensors(SimulatedDevice device, int count, uint firmware, bool hasEmf)
        {
            for (byte i = 0; i < count; i++)
            {
                device.Sensors.Add(new SimulatedSensor { Type = i, Id = $"{device.DeviceId}-S{i:00}", Firmware = firmware, HasEmf = hasEmf });
            }
        }

        public SimulatedDevice Add(SimulatedDevice device, bool usb, bool wifi)
        {
            Devices.Add(device);
            device.ServerIp = BitConverter.ToUInt32(_receiver.Address.GetAddressBytes(), 0);
            device.ServerPort = _receiver.Port;
            device.VisibleNetworks.Add(new SimulatedNetwork { Ssid = "StudioNet", SecurityType = 2, Band = 1, Rssi = -40 });
            device.VisibleNetworks.Add(new SimulatedNetwork { Ssid = "Guest", SecurityType = 0, Band = 0, Rssi = -70 });
            if (usb)
            {
                UsbBus.Plug(device);
            }

            if (wifi)
            {
                _wifiLinks[device] = new SimulatedWifiLink(device);
            }

            return device;
        }

        public SimulatedPhoneApp AddPhone(string deviceId, string deviceName)
        {
            var phone = new SimulatedPhoneApp(deviceId, deviceName, _remoteApi);
            _phones.Add(phone);
            return phone;
        }

        public void Remove(SimulatedDevice device)
        {
            if (device.OnUsb)
            {
                UsbBus.Unplug(device);
            }

            if (_wifiLinks.Remove(device, out SimulatedWifiLink link))
            {
                link.Dispose();
            }

            Devices.Remove(device);
        }

        public void Dispose()
        {
            foreach (SimulatedDevice device in Devices.ToList())
            {
                Remove(device);
            }

            _phones.ForEach(x => x.Dispose());
            _phones.Clear();
        }
    }
}
