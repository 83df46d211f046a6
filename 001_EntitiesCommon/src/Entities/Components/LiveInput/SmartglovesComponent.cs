using DeviceLibrary;
using DeviceLibrary.Interfaces;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>One Smartglove in the scene.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SmartglovesComponent : SensorHubComponent, ISmartgloveInputDevice
    {
        [JsonProperty("isRight")]
        private bool _isRight;

        public SmartglovesComponent(string deviceId, bool isRight, InputDevices detailedInputDevice = InputDevices.SmartgloveLight)
            : base(deviceId, detailedInputDevice)
        {
            _isRight = isRight;
        }

        public bool IsRight => _isRight;

        protected override InputDevices family => InputDevices.Smartgloves;

        /// <summary>The Coil Pro whose field this glove tracks in, or null.</summary>
        public CoilProComponent assignedCoilPro { get; private set; }

        public void AssignCoilPro(CoilProComponent coilPro)
        {
            var previous = assignedCoilPro;
            assignedCoilPro = coilPro;
            if (previous != coilPro)
                NotifyChanged(nameof(assignedCoilPro), coilPro);
        }

        public bool TryGetAssignedCoilPro(out CoilProComponent coilPro)
        {
            coilPro = assignedCoilPro?.entity != null ? assignedCoilPro : null;
            return coilPro != null;
        }

        public bool IsCoilProAvailable() => TryGetAssignedCoilPro(out _);
    }
}
