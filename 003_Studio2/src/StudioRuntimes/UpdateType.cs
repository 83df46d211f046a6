namespace StudioRuntimes
{
    /// <summary>
    /// How far the latest published version is ahead of the running one.
    /// </summary>
    public enum UpdateType
    {
        None,
        Patch,
        Minor,
        Major
    }
}
