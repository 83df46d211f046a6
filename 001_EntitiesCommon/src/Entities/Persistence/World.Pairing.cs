/*
 * Changes an actor's pairing in one role and reports it to listeners. They hear an unpair for the
 * replaced live action and then a pair for the new one, both carrying the actor's live clip. When
 * the change gives the actor a Coil Pro it lacked, OnLiveActorClipAddCoil is also raised.
 */
using System;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Events.LiveInputEvents;
using Entities.Helper;

namespace Entities.Persistence
{
    public partial class World
    {
        public event EventHandler<PairStatusEventArg> onPairStatusUpdated;
        public event EventHandler<LiveActorClipAddCoilEventArg> OnLiveActorClipAddCoil;

        /// <summary>Pairs or unpairs (null) a live action to an actor in a role, and tells listeners with the actor's live clip.</summary>
        public void SetPairing(NewtonComponent newton, LayerRole role, BaseLiveAction liveAction)
        {
            var previous = newton.GetPairedLiveAction(role);
            // Pairing the same live action again, or unpairing an empty role, returns without
            // raising events.
            if (previous == liveAction)
                return;

            // This is checked before the pairing changes, so only a newly attached Coil Pro raises
            // the coil event.
            var hadCoilPro = CoilProHelper.IsCoilProAttached(newton, out _);
            newton.SetPairing(role, liveAction);
            var liveClip = newton.GetLiveClip();

            if (previous != null)
                onPairStatusUpdated?.Invoke(this, new PairStatusEventArg(previous, PairStatusEventArg.EventType.Unpair, liveClip));
            if (liveAction != null)
                onPairStatusUpdated?.Invoke(this, new PairStatusEventArg(liveAction, PairStatusEventArg.EventType.Pair, liveClip));

            if (!hadCoilPro && CoilProHelper.IsCoilProAttached(newton, out CoilProComponent coilPro))
                OnLiveActorClipAddCoil?.Invoke(this, new LiveActorClipAddCoilEventArg(liveClip, coilPro));
        }
    }
}
