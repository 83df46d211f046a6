using System.Numerics;
using Entities.Components.LiveInput;

namespace Entities.JalvorixCaptureTools.SensorHub.Smartglove
{
    /// <summary>Where an actor's Smartgloves are relative to the Coil Pro they track in.</summary>
    public static class SmartGlovesNewtonRelations
    {
        /// <summary>
        /// The position, relative to the Coil Pro, of the glove's arm sensor (the hand master that tracks in the
        /// Coil Pro's field); false when the glove has no such sensor or no Coil Pro.
        /// </summary>
        public static bool TryGetArmSensorPosition(SmartglovesComponent glove, out Vector3 position, out MCUSensorComponent sensor)
        {
            sensor = glove?.GetCoilProSensor();
            position = sensor?.position ?? Vector3.Zero;
            return sensor != null && glove.IsCoilProAvailable();
        }
    }
}
