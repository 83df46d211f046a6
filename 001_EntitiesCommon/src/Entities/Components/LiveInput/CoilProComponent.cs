using System.Collections.Generic;
using System.Linq;
using DeviceLibrary;
using Entities.Animation.Actions.LiveActions;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>A Coil Pro in the scene: it anchors gloves and actors in its capture space.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CoilProComponent : BaseLiveInputComponent
    {
        public const float DefaultHeight = 1f;

        [JsonProperty("useCustomHeight")]
        private bool _useCustomHeight;

        [JsonProperty("customHeight")]
        private float _customHeight = DefaultHeight;

        [JsonProperty("captureSpaceVisible")]
        private bool _isCaptureSpaceVisible = true;

        [JsonProperty("upsideDown")]
        private bool _isUpsideDown;

        public CoilProComponent(string deviceId, InputDevices detailedInputDevice = InputDevices.CoilPro)
            : base(deviceId, detailedInputDevice)
        {
        }

        /// <summary>Distance from the coil within which tracking is best, in metres.</summary>
        public float SafeRange => 2f;
        public float MinimumRange => 0.3f;
        public float MaximumRange => 3f;

        protected override InputDevices family => InputDevices.CoilPro;

        public override BaseLiveAction CreateLiveAction() => new CoilProLiveAction(entity.name, DeviceID, entity);

        public bool UseCustomHeight
        {
            get => _useCustomHeight;
            set => SetValue(ref _useCustomHeight, value);
        }

        public float CustomHeight
        {
            get => _customHeight;
            set => SetValue(ref _customHeight, value);
        }

        public bool IsCaptureSpaceVisible
        {
            get => _isCaptureSpaceVisible;
            set => SetValue(ref _isCaptureSpaceVisible, value);
        }

        public bool IsUpsideDown() => _isUpsideDown;

        /// <summary>The actors whose gloves track in this Coil Pro's field (only those it is live for, with <paramref name="connectedOnly"/>).</summary>
        public List<NewtonComponent> GetCoilProAttachedActors(bool connectedOnly) =>
            entity?.world?.GetActors()
                .Where(n => (connectedOnly ? CoilProHelper.IsCoilProConnected(n, out var c) : CoilProHelper.IsCoilProAttached(n, out c)) && c == this)
                .ToList() ?? new List<NewtonComponent>();

        public void SetUpsideDown(bool upsideDown) => SetValue(ref _isUpsideDown, upsideDown, nameof(IsUpsideDown));

        /// <summary>Height of the coil above the floor: the custom height when set, else where it stands.</summary>
        public float GetHeightFromFloor() => _useCustomHeight ? _customHeight : entity?.transform.position.Y ?? 0f;
    }
}
