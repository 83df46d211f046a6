namespace EntityTypes.Folders
{
    /// <summary>What a scene folder holds.</summary>
    public enum FolderCategory
    {
        Clips
    }
}
