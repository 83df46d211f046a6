using System;
using Entities.Animation;
using Entities.Components.LiveInput;

namespace Entities.Events.LiveInputEvents
{
    /// <summary>An actor's live clip started tracking in a Coil Pro's field (through the actor's gloves).</summary>
    public class LiveActorClipAddCoilEventArg : EventArgs
    {
        public LiveActorClipAddCoilEventArg(ActorClip liveClip, CoilProComponent coilPro)
        {
            this.liveClip = liveClip;
            this.coilPro = coilPro;
        }

        public ActorClip liveClip { get; }
        public CoilProComponent coilPro { get; }
    }
}
