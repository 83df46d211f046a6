using System;
using System.Collections.Generic;
using JalvorixSession.models;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    /// <summary>The facet values now active in a library's search; <see cref="collapseFacet"/> asks to fold the facet lists.</summary>
    public class FiltersUpdatedArgs : EventArgs
    {
        public LibraryType libraryType { get; }
        public Dictionary<string, List<string>> filters { get; }
        public bool collapseFacet { get; }

        public FiltersUpdatedArgs(LibraryType libraryType, Dictionary<string, List<string>> filters, bool collapseFacet)
        {
            this.libraryType = libraryType;
            this.filters = filters;
            this.collapseFacet = collapseFacet;
        }
    }
}
