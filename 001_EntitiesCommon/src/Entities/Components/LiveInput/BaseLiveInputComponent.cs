using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Animation.Actions.LiveActions;
using Entities.Extensions;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>The scene's stand-in for a connected input device (suit, glove, phone, Coil Pro).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseLiveInputComponent : EntityComponent, IInputDevice
    {
        [JsonProperty("deviceId")]
        private string _deviceId;

        [JsonProperty("device")]
        private InputDevices _detailedInputDevice;

        protected BaseLiveInputComponent(string deviceId, InputDevices detailedInputDevice)
        {
            _deviceId = deviceId;
            _detailedInputDevice = detailedInputDevice;
        }

        public string DeviceID => _deviceId;

        /// <summary>The product family of this kind of input.</summary>
        protected abstract InputDevices family { get; }

        public InputDevices GetInputDevice(bool detailed = false) =>
            detailed && _detailedInputDevice != InputDevices.Unknown ? _detailedInputDevice : family;

        public InputDeviceTypes GetInputDeviceType() => DeviceLibraryHelper.GetInputDeviceType(this);

        public string GetInputDeviceTypeDisplayName() => GetInputDeviceType().GetDescription();

        public string GetInputDeviceDisplayName(bool detailed = true) => DeviceLibraryHelper.GetInputDeviceDisplayName(this, detailed);

        /// <summary>A new live action of this device's kind feeding this component's entity (not live until frames arrive).</summary>
        public abstract BaseLiveAction CreateLiveAction();
    }
}
