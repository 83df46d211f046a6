namespace Entities.Persistence.IWorld
{
    /// <summary>Base of a world; holds the state kinds shared by world queries.</summary>
    public abstract class WorldBase
    {
        /// <summary>Whether an actor's Coil Pro lets it calibrate.</summary>
        public enum CoilCalibrationState
        {
            Ready,
            NoCoilPro,
            CoilProNotLive,
            GlovesNotLive
        }
    }
}
