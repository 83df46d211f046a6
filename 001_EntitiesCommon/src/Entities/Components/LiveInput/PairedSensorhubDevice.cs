using Entities.Animation.Actions.LiveActions;

namespace Entities.Components.LiveInput
{
    /// <summary>An input device paired to an actor, with the live action that carries its frames.</summary>
    public class PairedSensorhubDevice<T> where T : BaseLiveInputComponent
    {
        public PairedSensorhubDevice(T device, BaseLiveAction liveAction)
        {
            this.device = device;
            this.liveAction = liveAction;
        }

        public T device { get; }
        public BaseLiveAction liveAction { get; }
    }
}
