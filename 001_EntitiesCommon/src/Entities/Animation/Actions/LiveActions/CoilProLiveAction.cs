using DeviceLibrary;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>Live input of a Coil Pro: places its entity in the capture space; it records no layer of its own.</summary>
    public class CoilProLiveAction : BaseLiveAction
    {
        public CoilProLiveAction(string name, string deviceId, Entity liveInputEntity) : base(name, deviceId, liveInputEntity)
        {
        }

        public override LayerRole layerRole => LayerRole.None;

        protected override InputDevices family => InputDevices.CoilPro;

        public Entity GetSyncedLiveEntity() => liveInputEntity;
    }
}
