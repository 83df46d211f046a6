/*
 * Declares what every connected device offers, whatever its link: hub identity, initialization and
 * error state, a custom name, sensor data and status events. It also covers firmware checks
 * against a folder of images and a status summary built from that same folder.
 */
using System;
using System.Threading.Tasks;
using DeviceLibrary.Models;

namespace DeviceLibrary.Interfaces
{
    /// <summary>
    /// A device connected to this computer, over USB or Wi-Fi.
    /// </summary>
    public interface IDevice : IInputDevice
    {
        event EventHandler<bool> onDeviceInitialized;
        event EventHandler onDeviceStatusUpdate;

        string HubSerialNumber { get; }
        string HubCpuID { get; }
        string HubProductionAssemblyNumber { get; }
        string CustomName { get; }
        bool SupportsCustomName { get; }
        bool HasSensors { get; }

        bool IsInitializing { get; }
        bool HasInitialized { get; }
        bool InitializedSuccessfully { get; }
        bool HasError { get; }
        DeviceError ErrorType { get; }
        bool IsUpdatingFirmware { get; }
        bool RequireReboot { get; }

        Task InitializeDevice();
        ConnectionType GetConnectionType();
        FirmwareVersion GetHubFirmwareVersion();
        bool TryGetSensorData(out ComSensorData sensorData);
        string GetLogInfo();

        Task SetDeviceName(string name);
        Task LoadDeviceName();

        bool HasNewFirmware(string firmwareFolderPath);
        /// <summary>
        /// Each firmware check takes the folder of firmware images to compare against. The out
        /// pairs hand back the version found in that folder and the version installed on the
        /// device.
        /// </summary>
        bool HasNewHubFirmware(string firmwareFolderPath, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion);
        bool HasNewSensorFirmware(string firmwareFolderPath, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion);
        bool CanUpgradeFirmware(string firmwareFolderPath, out string cannotUpgradeReason);
        DeviceStatus GetStatus(string firmwareFolderPath);
        string GetStatusMessage(string firmwareFolderPath);
    }
}
