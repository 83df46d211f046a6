using Entities.Components;
using static Entities.Persistence.IWorld.WorldBase;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    /// <summary>An actor waiting for its Coil Pro calibration: the overlay lists it with why it cannot start yet.</summary>
    public class CoilCalibratingActor
    {
        public NewtonComponent Actor { get; }

        public CoilCalibratingActor(NewtonComponent actor)
        {
            Actor = actor;
        }

        public string Name => Actor.entity?.name;

        public bool IsReady => Actor.IsCoilProCalibrationAllowed(out _, out _);

        public string NotReadyReason
        {
            get
            {
                Actor.IsCoilProCalibrationAllowed(out var reason, out CoilCalibrationState _);
                return reason;
            }
        }
    }
}
