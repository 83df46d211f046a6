using System.Collections.Generic;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    /// <summary>What a library search asks for: the text and, per facet category, the chosen values.</summary>
    public class SearchFilterInput
    {
        public string query { get; }
        public Dictionary<string, List<string>> filters { get; }

        public SearchFilterInput(string query, Dictionary<string, List<string>> filters)
        {
            this.query = query;
            this.filters = filters;
        }
    }
}
