namespace StudioRuntimes
{
    public enum StudioSceneFolderOperation
    {
        /// <summary>The element moved into another folder or to the root.</summary>
        Move,
        /// <summary>The element stays in its folder but its entry changed.</summary>
        Update
    }
}
