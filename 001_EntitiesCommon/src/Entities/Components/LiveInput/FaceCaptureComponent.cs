using DeviceLibrary;
using Entities.Animation.Actions.LiveActions;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>A face-capture phone app in the scene.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FaceCaptureComponent : BaseLiveInputComponent
    {
        public FaceCaptureComponent(string deviceId, bool supportsAutoCorrections = true)
            : base(deviceId, InputDevices.FaceCapture)
        {
            SupportsAutoCorrections = supportsAutoCorrections;
        }

        /// <summary>Whether the app sends what the automatic face corrections need.</summary>
        [JsonProperty]
        public bool SupportsAutoCorrections { get; private set; }

        protected override InputDevices family => InputDevices.FaceCapture;

        public override BaseLiveAction CreateLiveAction() => new FaceCaptureLiveAction(entity.name, DeviceID, entity);
    }
}
