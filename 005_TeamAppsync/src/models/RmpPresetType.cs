namespace GarmeDor.models
{
    /// <summary>PRESET: shipped with the studio (e.g. a bone-naming convention); TEAM: saved by a team member.</summary>
    public enum RmpPresetType
    {
        /// <summary>
        /// Member order fixes the underlying values (PRESET 0, TEAM 1); reordering changes any
        /// numeric serialization.
        /// </summary>
        PRESET,
        TEAM
    }
}
