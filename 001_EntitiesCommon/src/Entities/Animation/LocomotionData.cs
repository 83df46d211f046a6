namespace Entities.Animation
{
    /// <summary>The locomotion filter state of an actor clip's body layer, as the filter panel shows it.</summary>
    public struct LocomotionData
    {
        public bool IsLocomotionAvailable;
        public bool IsLocomotionEnabled;
        public bool IsKneePopFilterAvailable;
        public bool IsKneePopFilterEnabled;
        public bool IsElevationTrackingAvailable;
        public bool CanAccessElevationTracking;
        public bool IsElevationTrackingEnabled;
        public float StepHeight;
    }
}
