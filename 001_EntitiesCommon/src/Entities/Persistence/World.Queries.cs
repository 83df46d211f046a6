using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;

namespace Entities.Persistence
{
    public partial class World
    {
        public BaseLiveAction GetLiveActionByDeviceID(string deviceId) =>
            animation.sceneLiveActions.FirstOrDefault(a => a.DeviceID == deviceId);

        public bool IsLiveActionManuallyPaired(BaseLiveAction liveAction) => IsLiveActionManuallyPaired(liveAction, out _);

        /// <summary>Whether a live action is paired to an actor of this world, and to which.</summary>
        public bool IsLiveActionManuallyPaired(BaseLiveAction liveAction, out NewtonComponent pairedNewton)
        {
            pairedNewton = liveAction?.pairedTarget?.GetComponent<NewtonComponent>();
            return pairedNewton != null && pairedNewton.GetPairedLiveActions().Contains(liveAction);
        }

        public List<NewtonComponent> GetActors() => RootEntities.Select(e => e.GetComponent<NewtonComponent>()).Where(n => n != null).ToList();

        public CoilProComponent GetCoilPro() => entities.Select(e => e.GetComponent<CoilProComponent>()).FirstOrDefault(c => c != null);
    }
}
