/*
 * Adds the work done over a USB link: reading and writing the device's stored network settings,
 * scanning Wi-Fi from the device, flashing hub or sensor firmware from a folder, sending sensors
 * to boot, and saving the device log to a file.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Models;

namespace DeviceLibrary.Interfaces
{
    public interface IUSBDevice : IDevice
    {
        bool CanConfigureNetwork { get; }
        NetworkConfiguration NetworkConfiguration { get; }
        List<WifiScanData> ScannedWifiNetworks { get; }

        Task ScanForWifiNetworks(CancellationToken cancellationToken);
        Task WriteDeviceNetworkData(NetworkSettingsInput settings, CancellationToken cancellationToken);
        Task UpdateHubFirmware(string firmwareFolderPath, CancellationToken cancellationToken);
        Task UpdateSensorFirmware(string firmwareFolderPath, CancellationToken cancellationToken);
        Task SetSensorsToBoot();
        Task WriteDeviceLog(string path, CancellationToken cancellationToken);
    }
}
