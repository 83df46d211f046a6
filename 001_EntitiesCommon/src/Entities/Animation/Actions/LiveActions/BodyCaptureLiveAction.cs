/*
 * Body capture input: it records into the Suit layer and reports the Suit family when the input
 * entity gives no more detail.
 */
using DeviceLibrary;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>Live body capture input.</summary>
    public class BodyCaptureLiveAction : BaseLiveAction
    {
        public BodyCaptureLiveAction(string name, string deviceId, Entity liveInputEntity) : base(name, deviceId, liveInputEntity)
        {
        }

        public override LayerRole layerRole => LayerRole.Suit;

        protected override InputDevices family => InputDevices.Suit;
    }
}
