using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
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
            InputDevices family = inputDevice.GetInputDevice(false);
            if (family.IsSmartglove())
            {
                return inputDevice is ISmartgloveInputDevice { IsRight: true }
                    ? InputDeviceTypes.SmartgloveRight
                    : InputDeviceTypes.SmartgloveLeft;
            }

            return family switch
            {
                InputDevices.Suit => InputDeviceTypes.BodyCapture,
                InputDevices.PERCEPTION_NEURON => InputDeviceTypes.BodyCapture,
                InputDevices.FaceCapture => InputDeviceTypes.FaceCapture,
                InputDevices.CoilPro => InputDeviceTypes.CoilPro,
                _ => InputDeviceTypes.Unknown
            };
        }

        /// <summary>
        /// The product name of the device: its family, or with <paramref name="detailed"/> its exact variant.
        /// </summary>
        public static string GetInputDeviceDisplayName(this IInputDevice inputDevice, bool detailed = true)
        {
            return GetDescription(inputDevice.GetInputDevice(detailed));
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
            InputDevices device = inputDevice.GetInputDevice(false);
            return device.IsSmartsuitPro() || device is InputDevices.Smartgloves;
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

        public static SmartgloveMCUSensorName GetSmartgloveSensorName(IMCUSensorData sensor)
        {
            return (SmartgloveMCUSensorName)sensor.GetSensorType();
        }

        public static SmartsuitMCUSensorType GetSmartsuitSensorName(IMCUSensorData sensor)
        {
            return (SmartsuitMCUSensorType)sensor.GetSensorType();
        }

        public static string GetSensorDisplayName(InputDevices inputDevice, IMCUSensorData sensor)
        {
            if (inputDevice.IsSmartglove())
            {
                return GetSmartgloveSensorName(sensor).ToString();
            }

            return inputDevice.IsSmartsuitPro() ? GetSmartsuitSensorName(sensor).ToString() : $"Sensor {sensor.GetSensorType()}";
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

        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        private static bool TryGetHubRevision(string productionAssemblyNumber, out int revision)
        {
            revision = 0;
            int index = productionAssemblyNumber?.LastIndexOf("-R", StringComparison.Ordinal) ?? -1;
            return index >= 0 && int.TryParse(productionAssemblyNumber.Substring(index + 2), out revision);
        }
    }
}
