namespace TeamSearch
{
    /// <summary>The order of search results; each sorting is its own replica of the search index.</summary>
    public enum LibraryResultsSorting
    {
        Default,
        DateCreatedAscending,
        DateCreatedDescending,
        PriceAscending,
        PriceDescending,
        NameAscending,
        NameDescending
    }
}
