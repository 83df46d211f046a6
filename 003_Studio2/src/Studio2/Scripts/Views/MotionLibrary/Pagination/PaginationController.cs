/*
 * Works out the page count, the "Showing results start-end of total" label and whether a previous
 * or next page exists from the paging state and the result total. Page moves are only requested,
 * as a delta of -1 or +1 through onPageMoveRequest.
 */
using System;
using EntityMathematics;
using Studio2.Scripts.Managers.MotionLibrary;
using Studio2.Scripts.Managers.MotionLibrary.SearchState;
using Studio2.Scripts.Managers.MotionLibrary.SearchState.RequestState;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents;
using UnityEngine;
namespace Studio2.Scripts.Views.MotionLibrary.Pagination
{
    public class PaginationController : SerializedPropertyBase
    {
        private int currentPage;
        private int totalPages;

        public event EventHandler<int> onPageMoveRequest;

        public void UpdatePaginationState(PaginationState paginationState, int totalResults)
        {
            currentPage = paginationState.currentPage;
            // Ceiling division: 45 results at 20 per page gives (45+19)/20 = 3 pages.
            totalPages = (totalResults + paginationState.resultsPerPage - 1) / paginationState.resultsPerPage;
            // currentPage counts from zero. For page 2 with 20 per page and 45 results, start =
            // min(41,45) = 41 and end = clamp(60,0,45) = 45. With 0 results, the label reads "0-0
            // of 0".
            var start = Math.Min((currentPage * paginationState.resultsPerPage) + 1, totalResults);
            var end = EntityMathematics.Mathf.Clamp(start + paginationState.resultsPerPage - 1, 0, totalResults);
            PaginationText = $"Showing results {start}-{end} of {totalResults}";
            RaiseOnValueChanged();
        }

        public bool HasPreviousPage => currentPage > 0;
        /// <summary>
        /// With 0 pages this is false, since 0 &lt; -1 fails.
        /// </summary>
        public bool HasNextPage => currentPage < totalPages - 1;
        public string PaginationText { get; private set; }
        
        #region Called from Unity Components
        [ContextMenu("Previous Page")]
        public void GoToPreviousPage()
        {
            onPageMoveRequest?.Invoke(this, -1);
        }

        [ContextMenu("Next Page")]
        public void GoToNextPage()
        {
            onPageMoveRequest?.Invoke(this, +1);
        }
        #endregion
    }
}
