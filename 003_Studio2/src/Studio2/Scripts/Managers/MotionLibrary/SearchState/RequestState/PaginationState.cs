namespace Studio2.Scripts.Managers.MotionLibrary.SearchState.RequestState
{
    /// <summary>The page a library search shows (counted from 0) and how many results a page holds.</summary>
    public class PaginationState
    {
        public int currentPage { get; }
        public int resultsPerPage { get; }

        public PaginationState(int currentPage, int resultsPerPage)
        {
            this.currentPage = currentPage;
            this.resultsPerPage = resultsPerPage;
        }
    }
}
