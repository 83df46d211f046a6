namespace Studio2.Scripts.UI.ColorManagement
{
    /// <summary>
    /// Colour roles of the studio's 3D content and signals; a theme gives each its colour.
    /// </summary>
    public enum StudioColorTags
    {
        ColorNotFound,
        FaceCapture,
        FootLockL,
        FootLockR,
        GloveL,
        GloveR,
        SignalYellow500,
        Suit,
        Transparent,
    }
}
