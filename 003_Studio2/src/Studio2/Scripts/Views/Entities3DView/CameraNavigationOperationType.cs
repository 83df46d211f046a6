namespace Studio2.Scripts.Views.Entities3DView
{
    /// <summary>How the user moved the 3D view's camera.</summary>
    public enum CameraNavigationOperationType
    {
        Orbit,
        Pan,
        Zoom,
        Focus
    }
}
