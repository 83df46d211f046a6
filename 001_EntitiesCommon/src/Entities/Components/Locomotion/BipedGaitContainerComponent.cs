using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities.Animation.Layers;

namespace Entities.Components.Locomotion
{
    /// <summary>
    /// Follows an actor's two feet as it moves and tells where a foot is planted: a foot is planted while it moves slower
    /// than <see cref="BaseLayer.FootLockSpeed"/>, at the place where it came to rest.
    /// </summary>
    public class BipedGaitContainerComponent
    {
        /// <summary>
        /// Last sample of one foot. The contact point is updated only when the foot goes from
        /// moving to planted.
        /// </summary>
        private class FootState
        {
            public Vector3 position;
            public double time;
            public bool planted;
            public Vector3 contact;
        }

        private readonly NewtonComponent _newton;
        private readonly Dictionary<string, FootState> _feet = new Dictionary<string, FootState>();

        public BipedGaitContainerComponent(NewtonComponent newton)
        {
            _newton = newton;
        }

        /// <summary>Samples the foot bone <paramref name="footBoneName"/> at <paramref name="seconds"/>; true with its contact point while it is planted.</summary>
        public bool TryGetFootContact(string footBoneName, double seconds, out Vector3 contact)
        {
            contact = default;
            // With no entity, or no bone of that name, the foot reports not planted.
            var foot = _newton.entity?.GetSelfAndDescendants().FirstOrDefault(e => e.name == footBoneName);
            if (foot == null)
                return false;

            var position = foot.transform.position;
            if (!_feet.TryGetValue(footBoneName, out var state))
            {
                // The first sample of a foot only sets the baseline, since speed needs two
                // samples.
                _feet[footBoneName] = new FootState { position = position, time = seconds };
                return false;
            }

            var elapsed = seconds - state.time;
            // Time going backwards resets the baseline instead of giving a negative speed.
            if (elapsed < 0)
            {
                _feet[footBoneName] = new FootState { position = position, time = seconds };
                return false;
            }
            // Zero elapsed time keeps the previous state and avoids dividing by zero.
            if (elapsed > 0)
            {
                // Speed is distance over seconds, e.g. 0.02 units in 0.1 s is 0.2 per second,
                // compared with FootLockSpeed.
                var planted = (position - state.position).Length() / elapsed < BaseLayer.FootLockSpeed;
                if (planted && !state.planted)
                    state.contact = position;
                state.planted = planted;
                state.position = position;
                state.time = seconds;
            }

            contact = state.contact;
            return state.planted;
        }
    }
}
