namespace Studio2.Scripts.Models.DataClasses
{
    /// <summary>The fixed views the scene camera can be put into.</summary>
    public enum FixedCameraViews
    {
        Perspective,
        Front,
        Back,
        Left,
        Right,
        Top
    }
}
