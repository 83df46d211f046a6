/*
 * Answers whether an actor, or any actor animated by a clip player, has a Coil Pro, and reports a
 * glove's Coil Pro signal state. The actor check asks the left and then the right paired
 * Smartglove for an assigned Coil Pro. The connected check also requires the world's live action
 * for that Coil Pro's device ID to be receiving data. The clip-player overloads pass each clip's
 * main target actor to TryFirst and stop at the first match.
 */
using System.Linq;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;

namespace Entities.Helper
{
    /// <summary>
    /// Coil Pro relations: a Coil Pro is attached to an actor when a Smartglove paired to the actor tracks in its
    /// field; it is connected when it is also live.
    /// </summary>
    public static class CoilProHelper
    {
        /// <summary>
        /// The left glove is asked first, so when both gloves report a Coil Pro, the left one's is
        /// returned.
        /// </summary>
        public static bool IsCoilProAttached(NewtonComponent newton, out CoilProComponent coilPro)
        {
            coilPro = null;
            if (newton == null)
                return false;

            foreach (var glove in new[] { newton.GetPairedSmartgloveLeft(), newton.GetPairedSmartgloveRight() })
            {
                if (glove != null && glove.device.TryGetAssignedCoilPro(out coilPro))
                    return true;
            }

            return false;
        }

        public static bool IsCoilProConnected(NewtonComponent newton, out CoilProComponent coilPro)
        {
            // A missing world, or no live action with that device ID, makes the null-conditional
            // chain null, which does not equal true, so the result is false.
            return IsCoilProAttached(newton, out coilPro)
                   && newton.entity.world?.GetLiveActionByDeviceID(coilPro.DeviceID)?.IsDataReceiverLive() == true;
        }

        public static bool IsCoilProAttached(IClipPlayer clipPlayer, out CoilProComponent coilPro)
        {
            return TryFirst(clipPlayer, IsCoilProAttached, out coilPro);
        }

        public static bool IsCoilProConnected(IClipPlayer clipPlayer, out CoilProComponent coilPro)
        {
            return TryFirst(clipPlayer, IsCoilProConnected, out coilPro);
        }

        /// <summary>Whether a Coil Pro is attached to the given actor in one of the clip player's clips.</summary>
        public static bool IsCoilProAttached(this IClipPlayer clipPlayer, out CoilProComponent coilPro, NewtonComponent newton)
        {
            // Only the given actor can match; other clips' actors get a null Coil Pro and false,
            // so the search moves on.
            return TryFirst(clipPlayer, (NewtonComponent n, out CoilProComponent c) =>
            {
                c = null;
                return n == newton && IsCoilProAttached(n, out c);
            }, out coilPro);
        }

        public static bool IsCoilProAttached(IActorClip actorClip, out CoilProComponent coilPro) =>
            IsCoilProAttached((IClipPlayer)actorClip, out coilPro);

        public static CoilSignalStatus GetCoilSignalStatus(SmartglovesComponent glove)
        {
            var sensor = glove.GetCoilProSensor();
            if (sensor == null || sensor.isOffline)
                return CoilSignalStatus.NoSignal;
            if (sensor.IsEMFSaturated)
                return CoilSignalStatus.Saturated;
            // A live, unsaturated sensor counts as Ok only once its EMF flip is decided; before
            // that it is Uninitialized.
            return sensor.IsEmfFlipDecided ? CoilSignalStatus.Ok : CoilSignalStatus.Uninitialized;
        }

        /// <summary>Residual below 5 % is good, below 15 % fair, below 30 % poor, else bad.</summary>
        public static CoilResidualQuality GetCoilSignalQuality(SmartglovesComponent glove)
        {
            var residual = glove.GetCoilProSensorEmfResidual();
            // The thresholds are strict, so a residual of exactly 15 is Poor, not Fair.
            return residual < 5f ? CoilResidualQuality.Good
                : residual < 15f ? CoilResidualQuality.Fair
                : residual < 30f ? CoilResidualQuality.Poor
                : CoilResidualQuality.Bad;
        }

        private delegate bool NewtonQuery(NewtonComponent newton, out CoilProComponent coilPro);

        private static bool TryFirst(IClipPlayer clipPlayer, NewtonQuery query, out CoilProComponent coilPro)
        {
            coilPro = null;
            foreach (var clip in clipPlayer?.GetClips() ?? Enumerable.Empty<AnimationClip>())
            {
                // A clip with no main target entity passes a null actor, and every query answers
                // that with false.
                if (query(GetNewton(clip), out coilPro))
                    return true;
            }

            return false;
        }

        private static NewtonComponent GetNewton(AnimationClip clip) =>
            clip.TryGetMainTargetEntity(out Entity target) ? target.GetComponent<NewtonComponent>() : null;
    }
}
