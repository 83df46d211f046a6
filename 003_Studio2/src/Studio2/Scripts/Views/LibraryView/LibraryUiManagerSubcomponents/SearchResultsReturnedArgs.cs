/*
 * Event data for a finished library search: the search input it ran with, the pagination state it
 * ended in and how many results came back, all fixed at construction.
 */
using System;
using Studio2.Scripts.Managers.MotionLibrary.SearchState.RequestState;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    public class SearchResultsReturnedArgs : EventArgs
    {
        public SearchFilterInput searchInput { get; }
        public PaginationState paginationState { get; }
        public int resultsCount { get; }

        public SearchResultsReturnedArgs(SearchFilterInput searchInput, PaginationState paginationState, int resultsCount)
        {
            this.searchInput = searchInput;
            this.paginationState = paginationState;
            this.resultsCount = resultsCount;
        }
    }
}
