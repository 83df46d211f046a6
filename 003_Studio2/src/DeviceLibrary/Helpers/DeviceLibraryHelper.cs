using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities.Extensions;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes.LiveInputFrames;

namespace DeviceLibrary.Helpers
{
    public static class DeviceLibraryHelper
    {
        /// <summary>
        /// The first production revision of the Smartgloves hub that carries the SANE sensor (read from the
        /// production assembly number, "&lt;product&gt;-R&lt;revision&gt;").
        /// </summary>
        public const int SANE_FIRST_HUB_REVISION = 3;

        public static InputDevices GetInputDevice(IInputDevice inputDevice, bool detailed = false)
        {
            return inputDevice.GetInputDevice(detailed);
        }

        public static InputDeviceTypes GetInputDeviceType(this IInputDevice inputDevice)
        {
            InputDeviceTypes type = GetInputDeviceType(inputDevice.GetInputDevice(false));
            return type == InputDeviceTypes.SmartgloveLeft && inputDevice is ISmartgloveInputDevice { IsRight: true }
                ? InputDeviceTypes.SmartgloveRight
                : type;
        }

        /// <summary>
        /// The input a device model gives; the model does not tell a glove's hand, so a glove counts as left.
        /// </summary>
        public static InputDeviceTypes GetInputDeviceType(InputDevices inputDevice)
        {
            if (inputDevice.IsSmartglove())
            {
                return InputDeviceTypes.SmartgloveLeft;
            }

            if (inputDevice.IsSmartsuitPro())
            {
                return InputDeviceTypes.BodyCapture;
            }

            return inputDevice switch
            {
                InputDevices.PERCEPTION_NEURON => InputDeviceTypes.BodyCapture,
                InputDevices.FaceCapture => InputDeviceTypes.FaceCapture,
                InputDevices.CoilPro or InputDevices.CoilProUSB => InputDeviceTypes.CoilPro,
                _ => InputDeviceTypes.Unknown
            };
        }

        /// <summary>
        /// The inputs an actor can be paired with: a body, each hand and a face (a Coil Pro is attached, not paired).
        /// </summary>
        public static bool CanPairToActor(this InputDeviceTypes inputDeviceType)
        {
            return inputDeviceType is InputDeviceTypes.BodyCapture or InputDeviceTypes.SmartgloveLeft
                or InputDeviceTypes.SmartgloveRight or InputDeviceTypes.FaceCapture;
        }

        /// <summary>
        /// The product name of the device: its family, or with <paramref name="detailed"/> its exact variant.
        /// </summary>
        public static string GetInputDeviceDisplayName(this IInputDevice inputDevice, bool detailed = true)
        {
            return inputDevice.GetInputDevice(detailed).GetDescription();
        }

        /// <summary>
        /// The name a user knows the device by: its custom name if it has one, else its product name; optionally
        /// followed by its device id.
        /// </summary>
        public static string GetDeviceDisplayName(IInputDevice inputDevice, bool includeDeviceID)
        {
            string name = inputDevice is IDevice { SupportsCustomName: true } device && !string.IsNullOrWhiteSpace(device.CustomName)
                ? device.CustomName
                : inputDevice.GetInputDeviceDisplayName(false);

            return includeDeviceID && !string.IsNullOrWhiteSpace(inputDevice.DeviceID) ? $"{name} ({inputDevice.DeviceID})" : name;
        }

        public static bool IsSmartglove(this InputDevices inputDevice)
        {
            return inputDevice is InputDevices.Smartgloves or InputDevices.SmartgloveLight or InputDevices.SmartgloveDark
                or InputDevices.SmartgloveUsb or InputDevices.GLOVECAP_WIFI;
        }

        public static bool IsSmartsuitPro(this InputDevices inputDevice)
        {
            return inputDevice is InputDevices.Suit or InputDevices.SmartsuitPro or InputDevices.Smartsuit_Pro_II
                or InputDevices.SmartsuitProGloveReady or InputDevices.SmartsuitProUsb;
        }

        /// <summary>
        /// Sensor diagnostics exist for the devices with sensors: Smartsuit Pro and Smartgloves.
        /// </summary>
        public static bool HasDeviceDiagnostics(IInputDevice inputDevice)
        {
            return HasDeviceDiagnostics(inputDevice.GetInputDevice(false));
        }

        public static bool HasDeviceDiagnostics(InputDevices device)
        {
            return device.IsSmartsuitPro() || (device.IsSmartglove() && device != InputDevices.GLOVECAP_WIFI);
        }

        /// <summary>
        /// Whether a Smartglove's hub is of a revision with the SANE sensor.
        /// </summary>
        public static bool HasSANE(ISmartgloveDevice smartglove)
        {
            return TryGetHubRevision(smartglove?.HubProductionAssemblyNumber, out int revision) && revision >= SANE_FIRST_HUB_REVISION;
        }

        /// <summary>
        /// Two Smartgloves make an invalid pair when they are not one left and one right glove, when one is integrated
        /// in a suit and the other is not, or when only one of them has the SANE sensor (their data cannot be combined).
        /// </summary>
        public static bool IsInvalidSmartglovesPair(ISmartgloveDevice left, ISmartgloveDevice right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            return left.IsRight || !right.IsRight ||
                   (left is IIntegratedSmartgloveDevice) != (right is IIntegratedSmartgloveDevice) ||
                   HasSANE(left) != HasSANE(right);
        }

        /// <summary>
        /// True if the glove-ready suit has both gloves connected and they make an invalid pair.
        /// </summary>
        public static bool HasInvalidSmartglovesPair(ISmartsuitProDevice smartsuitPro, out ISmartgloveDevice left, out ISmartgloveDevice right)
        {
            left = smartsuitPro?.ConnectedGloveLeft;
            right = smartsuitPro?.ConnectedGloveRight;
            return smartsuitPro is { IsGloveReadySuit: true } && IsInvalidSmartglovesPair(left, right);
        }

        /// <summary>
        /// Finds the connected device (or a suit's integrated glove) of the manager with the input device's id.
        /// </summary>
        public static bool TryGetDevice<T>(IDeviceManager manager, IInputDevice inputDevice, out T device) where T : IDevice
        {
            device = GetDevicesWithGloves(manager).OfType<T>().FirstOrDefault(x => x.DeviceID == inputDevice?.DeviceID);
            return device != null;
        }

        /// <summary>
        /// Finds the glove-ready suit of the manager the Smartglove is integrated in.
        /// </summary>
        public static bool TryGetIntegratedSmartsuitPro(IDeviceManager manager, ISmartgloveInputDevice smartglove, out ISmartsuitProDevice smartsuitPro)
        {
            smartsuitPro = manager?.GetDevices().OfType<ISmartsuitProDevice>().FirstOrDefault(x =>
                x.ConnectedGloveLeft?.DeviceID == smartglove?.DeviceID || x.ConnectedGloveRight?.DeviceID == smartglove?.DeviceID);
            return smartsuitPro != null;
        }

        /// <summary>
        /// Finds the other glove of a Smartgloves pair: the glove of the other hand whose serial number is the same but
        /// for its last (hand) character.
        /// </summary>
        public static bool TryGetMatchingSmartglovePair(IDeviceManager manager, ISmartgloveInputDevice smartglove, out ISmartgloveDevice otherSmartglove)
        {
            otherSmartglove = null;
            var gloves = GetDevicesWithGloves(manager).OfType<ISmartgloveDevice>().ToList();
            ISmartgloveDevice glove = gloves.FirstOrDefault(x => x.DeviceID == smartglove?.DeviceID);
            string pairSerial = GetPairSerial(glove);
            if (pairSerial == null)
            {
                return false;
            }

            otherSmartglove = gloves.FirstOrDefault(x => x.IsRight != glove.IsRight && GetPairSerial(x) == pairSerial);
            return otherSmartglove != null;
        }

        private static string GetPairSerial(ISmartgloveDevice glove)
        {
            string serial = glove?.HubSerialNumber;
            return string.IsNullOrEmpty(serial) ? null : serial.Substring(0, serial.Length - 1);
        }

        private static IEnumerable<IDevice> GetDevicesWithGloves(IDeviceManager manager)
        {
            foreach (IDevice device in manager?.GetDevices() ?? Enumerable.Empty<IDevice>())
            {
                yield return device;
                if (device is ISmartsuitProDevice suit)
                {
                    if (suit.ConnectedGloveLeft != null) yield return suit.ConnectedGloveLeft;
                    if (suit.ConnectedGloveRight != null) yield return suit.ConnectedGloveRight;
                }
            }
        }

        public static SmartgloveMCUSensorName GetSmartgloveSensorName(IMCUSensorData sensor)
        {
            return (SmartgloveMCUSensorName)sensor.GetSensorType();
        }

        public static SmartsuitMCUSensorType GetSmartsuitSensorName(IMCUSensorData sensor)
        {
            return (SmartsuitMCUSensorType)sensor.GetSensorType();
        }

        public static string GetSensorDisplayName(InputDevices inputDevice, byte sensorType)
        {
            if (inputDevice.IsSmartglove())
            {
                return ((SmartgloveMCUSensorName)sensorType).ToString();
            }

            return inputDevice.IsSmartsuitPro() ? ((SmartsuitMCUSensorType)sensorType).ToString() : $"Sensor {sensorType}";
        }

        /// <summary>
        /// The newest Coil Pro hub firmware in the firmware folder.
        /// </summary>
        public static FirmwareVersion GetLatestAvailableCoilFirmwareVersion(string firmwareFolderPath)
        {
            return GetLatestFirmware(firmwareFolderPath, InputDevices.CoilPro, FirmwareKind.Hub);
        }

        /// <summary>
        /// The newest firmware of a product family in the firmware folder, whose files are
        /// "&lt;folder&gt;/&lt;family&gt;/&lt;hub|sensor&gt;_&lt;major.minor.patch&gt;.bin".
        /// </summary>
        public static FirmwareVersion GetLatestFirmware(string firmwareFolderPath, InputDevices family, FirmwareKind kind)
        {
            return GetLatestFirmwareFile(firmwareFolderPath, family, kind, out _);
        }

        public static FirmwareVersion GetLatestFirmwareFile(string firmwareFolderPath, InputDevices family, FirmwareKind kind, out string filePath)
        {
            string folder = Path.Combine(firmwareFolderPath, family.ToString());
            string prefix = kind == FirmwareKind.Hub ? "hub_" : "sensor_";
            var latest = (Directory.Exists(folder) ? Directory.GetFiles(folder, prefix + "*.bin") : Array.Empty<string>())
                .Select(path => (path, ok: FirmwareVersion.TryParse(Path.GetFileNameWithoutExtension(path).Substring(prefix.Length), out FirmwareVersion version), version))
                .Where(x => x.ok)
                .OrderByDescending(x => x.version)
                .FirstOrDefault();

            if (latest.path == null)
            {
                throw new FileNotFoundException($"No {kind} firmware for {family} in {folder}");
            }

            filePath = latest.path;
            return latest.version;
        }

        private static bool TryGetHubRevision(string productionAssemblyNumber, out int revision)
        {
            revision = 0;
            int index = productionAssemblyNumber?.LastIndexOf("-R", StringComparison.Ordinal) ?? -1;
            return index >= 0 && int.TryParse(productionAssemblyNumber.Substring(index + 2), out revision);
        }
    }
}
