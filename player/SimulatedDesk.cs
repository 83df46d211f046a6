using System.Net;
using DeviceSimulators;
using Jalvorix.Configuration;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The devices on the desk: once the studio listens for devices, switches on the simulated ones the
    /// "Devices:Simulated" setting specifies (none when it is empty).
    /// </summary>
    public class SimulatedDesk : MonoBehaviour
    {
        private SimulatedDeviceRack _rack;

        private void Update()
        {
            if (_rack != null || StudioRuntimeUnity.WifiManager == null)
            {
                return;
            }

            ISettings settings = SettingsManager.Current;
            IPAddress host = IPAddress.Parse(settings.GetValue(StudioRuntimeUnity.DEVICE_RECEIVER_HOST_SETTING, "127.0.0.1"));
            _rack = SimulatedDeviceRack.FromSpecification(settings.GetValue("Devices:Simulated", ""),
                new IPEndPoint(host, settings.GetValue(StudioRuntimeUnity.DEVICE_RECEIVER_PORT_SETTING, 14041)),
                new IPEndPoint(host, settings.GetValue(StudioRuntimeUnity.REMOTE_API_PORT_SETTING, 14045)));
        }

        private void OnApplicationQuit()
        {
            _rack?.Dispose();
        }
    }
}
