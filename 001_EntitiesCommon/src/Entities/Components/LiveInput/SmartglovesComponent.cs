using DeviceLibrary;
using DeviceLibrary.Interfaces;
using Entities.Animation.Actions.LiveActions;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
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

        public override BaseLiveAction CreateLiveAction() => new SmartgloveLiveAction(entity.name, DeviceID, entity, _isRight);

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

        /// <summary>The glove's hand master sensor, the one that tracks in the Coil Pro's field.</summary>
        public MCUSensorComponent GetCoilProSensor() => GetMCUComponentForSensorType((byte)SmartgloveMCUSensorName.HandMaster);

        /// <summary>The sensor's field residual in percent (0 = the reading fits the field exactly).</summary>
        public float GetCoilProSensorEmfResidual() => (GetCoilProSensor()?.RelativeEmfResidual ?? 1f) * 100f;

        public bool IsCoilProSensorEmfFlipDecided() => GetCoilProSensor()?.IsEmfFlipDecided == true;

        /// <summary>How far the tracked position can be trusted, 0 to 1.</summary>
        public float GetCoilProSensorPositionTrust() => 1f - System.Math.Clamp(GetCoilProSensorEmfResidual() / 100f, 0f, 1f);

        /// <summary>Whether the glove is nearer the Coil Pro than its minimum range, and how near.</summary>
        public bool IsCoilProTooClose(out float distance)
        {
            var sensor = GetCoilProSensor();
            distance = sensor?.position.Length() ?? float.MaxValue;
            return TryGetAssignedCoilPro(out var coilPro) && sensor != null && distance < coilPro.MinimumRange;
        }
    }
}
