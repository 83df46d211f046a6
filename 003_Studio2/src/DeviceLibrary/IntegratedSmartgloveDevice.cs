/*
 * Models a glove with no link of its own that talks through the suit it is plugged into. Each
 * command is tagged with the glove's port and sent through the parent suit's SendCommand. The
 * reply's state is then narrowed to this glove's part. Address, compatibility and connection type
 * are all read from the parent.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Newtonsoft.Json.Linq;

namespace DeviceLibrary
{
    /// <summary>
    /// A Smartglove plugged into a glove-ready Smartsuit Pro: it is reached through the suit's connection.
    /// </summary>
    public class IntegratedSmartgloveDevice : DeviceBase, IIntegratedSmartgloveDevice
    {
        private readonly string _port;

        public ISmartsuitProDevice ParentSmartsuitPro { get; }

        public IntegratedSmartgloveDevice(string deviceId, ISmartsuitProDevice parentSmartsuitPro, string port)
            : base(deviceId)
        {
            ParentSmartsuitPro = parentSmartsuitPro;
            _port = port;
        }

        private IWiFiDevice ParentWiFi => ParentSmartsuitPro as IWiFiDevice;

        public IPAddress IPAddress => ParentWiFi?.IPAddress;

        /// <summary>The live state of the glove's own sensors, streamed with its suit's state.</summary>
        public SensorWifiData SensorWifiData { get; } = new SensorWifiData();

        /// <summary>
        /// Counts as an error when the state has no product entry or the product maps to no known
        /// family.
        /// </summary>
        public bool HasDefinitionFrameError => State["product"] == null || GetInputDevice(false) == InputDevices.Unknown;

        public bool HasBadEmfResidualState => Read<bool>("emfResidualBad");

        /// <summary>
        /// With no Wi-Fi parent, compatibility defaults to true.
        /// </summary>
        public bool IsDeviceServiceCompatible() => ParentWiFi?.IsDeviceServiceCompatible() ?? true;

        public override ConnectionType GetConnectionType() => JalvorixDeviceHelper.GetConnectionType(ParentSmartsuitPro);

        protected internal override async Task<JObject> SendCommand(JObject request, CancellationToken cancellationToken)
        {
            request["target"] = _port;
            JObject reply = await ((DeviceBase)ParentSmartsuitPro).SendCommand(request, cancellationToken);
            // A port of "left" picks the gloveLeft state, and any other port value picks
            // gloveRight.
            reply["state"] = reply["state"]?[_port == "left" ? "gloveLeft" : "gloveRight"];
            return reply;
        }
    }
}
