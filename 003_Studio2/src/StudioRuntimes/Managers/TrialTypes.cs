/*
 * Feature trials a user can be given; face capture only.
 */
namespace StudioRuntimes.Managers
{
    public enum TrialTypes
    {
        FaceCapture
    }
}
