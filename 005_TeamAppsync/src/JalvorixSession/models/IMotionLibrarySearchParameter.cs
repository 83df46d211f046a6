namespace JalvorixSession.models
{
    /// <summary>One value of a search facet, e.g. category "categories", value "Dance".</summary>
    public interface IMotionLibrarySearchParameter
    {
        string GetFilterCategoryName();
        string GetFilterParameterName();
        string GetFilterParameterDisplayName();
    }
}
