/*
 * Face capture input: it records into the FaceCapture layer and reports the FaceCapture family
 * when the input entity gives no more detail.
 */
using DeviceLibrary;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>Live face capture input.</summary>
    public class FaceCaptureLiveAction : BaseLiveAction
    {
        public FaceCaptureLiveAction(string name, string deviceId, Entity liveInputEntity) : base(name, deviceId, liveInputEntity)
        {
        }

        public override LayerRole layerRole => LayerRole.FaceCapture;

        protected override InputDevices family => InputDevices.FaceCapture;
    }
}
