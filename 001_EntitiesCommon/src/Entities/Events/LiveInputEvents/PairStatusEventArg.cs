using System;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;

namespace Entities.Events.LiveInputEvents
{
    /// <summary>A live input was paired to or unpaired from an actor; <see cref="liveClip"/> is that actor's live clip.</summary>
    public class PairStatusEventArg : EventArgs
    {
        public enum EventType
        {
            Pair,
            Unpair
        }

        public PairStatusEventArg(BaseLiveAction liveAction, EventType isPaired, ActorClip liveClip)
        {
            this.liveAction = liveAction;
            this.isPaired = isPaired;
            this.liveClip = liveClip;
        }

        public BaseLiveAction liveAction { get; }
        public EventType isPaired { get; }
        public ActorClip liveClip { get; }
    }
}
