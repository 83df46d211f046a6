using System.Numerics;
using EntityTypes.LiveInputFrames;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>One sensor (MCU) of a device as the scene keeps it: its type, status, flags and tracked values.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MCUSensorComponent : EntityComponent, IMCUSensorData
    {
        [JsonProperty("sensorType")]
        private byte _sensorType;

        [JsonProperty("status")]
        private byte _status;

        private bool _magnetometerDisabled;
        private bool _emfSaturated;
        private bool _gyroscopeSaturated;
        private bool _accelerometerSaturated;
        private Vector3 _position;
        private float _relativeEmfResidual;
        private bool _isOffline;

        public MCUSensorComponent(byte sensorType)
        {
            _sensorType = sensorType;
        }

        public byte GetSensorType() => _sensorType;
        public byte GetSensorStatus() => _status;
        public bool GetMagnetometerDisabled() => _magnetometerDisabled;
        public bool GetEmfSaturated() => _emfSaturated;
        public bool GetGyroscopeSaturated() => _gyroscopeSaturated;
        public bool GetAccelerometerSaturated() => _accelerometerSaturated;

        /// <summary>Position of the sensor in the Coil Pro's field.</summary>
        public Vector3 position { get => _position; set => SetValue(ref _position, value); }

        /// <summary>How far the Coil Pro field reading is from the expected one (0 = exact).</summary>
        public float RelativeEmfResidual { get => _relativeEmfResidual; set => SetValue(ref _relativeEmfResidual, value); }

        public bool IsEMFSaturated { get => _emfSaturated; set => SetValue(ref _emfSaturated, value); }

        public bool isOffline { get => _isOffline; set => SetValue(ref _isOffline, value); }

        /// <summary>Whether the sensor has settled which side of the Coil Pro's field it is on.</summary>
        public bool IsEmfFlipDecided { get; set; }

        /// <summary>Takes a sensor's streamed state.</summary>
        public void SetSensorData(IMCUSensorData data)
        {
            SetValue(ref _status, data.GetSensorStatus(), nameof(GetSensorStatus));
            _magnetometerDisabled = data.GetMagnetometerDisabled();
            IsEMFSaturated = data.GetEmfSaturated();
            _gyroscopeSaturated = data.GetGyroscopeSaturated();
            _accelerometerSaturated = data.GetAccelerometerSaturated();
        }
    }
}
